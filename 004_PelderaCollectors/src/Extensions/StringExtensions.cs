/*
 * String helpers for lenient date parsing and text-to-bytes encoding, with UTF-8 as the default
 * encoding.
 */
using System;
using System.Globalization;
using static System.DateTime;
using System.Text;
using Peldera.Infra;

namespace Peldera.Collectors.Extensions
{
    public static class StringExtensions
    {
        public static DateTime ToDateTime(
            this string date)
        {
            // Null or empty input returns DateTime.MinValue without parsing.
            if (string.IsNullOrEmpty(date))
                return MinValue;

            // The TryParse result is ignored: on failure result stays at its default, so
            // unparseable text also yields MinValue and looks the same as empty input.
            TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result);
            return result;
        }

        public static byte[] GetBytes(this string text)
        {
            return GetBytes(text, Encoding.UTF8);
        }

        public static byte[] GetBytes(
            this string text,
            Encoding encoding)
        {
            // A null encoding throws even when text is null; null text then returns null rather
            // than an empty array.
            Ensure.NotNull(nameof(encoding), encoding);
            
            if (text is null)
                return null;

            return encoding.GetBytes(text);
        }
    }
}
