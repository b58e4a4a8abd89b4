/*
 * Stands in for the Config.Net package (not served here): the flat array key forms
 * "Name.$l" (array length) and "Name[i]" (array element).
 */
using System.Text.RegularExpressions;

namespace Config.Net.Core
{
    public static class FlatArrays
    {
        private const string LengthSuffix = ".$l";
        private static readonly Regex ElementRegex = new Regex(@"^(.+)\[(\d+)\]$", RegexOptions.Compiled);

        /// <summary>The stored value under the bare name is a comma-separated list; its item count is the length.</summary>
        public static bool IsArrayLength(string key, Func<string, string> getValue, out int length)
        {
            length = 0;
            if (key == null || !key.EndsWith(LengthSuffix))
            {
                return false;
            }

            var value = getValue(key.Substring(0, key.Length - LengthSuffix.Length));
            if (value == null)
            {
                return false;
            }

            length = ParseList(value).Length;
            return true;
        }

        public static bool IsArrayElement(string key, Func<string, string> getValue, out string element)
        {
            element = null;
            var match = key == null ? Match.Empty : ElementRegex.Match(key);
            if (!match.Success)
            {
                return false;
            }

            var value = getValue(match.Groups[1].Value);
            if (value == null)
            {
                return false;
            }

            var items = ParseList(value);
            var index = int.Parse(match.Groups[2].Value);
            if (index >= items.Length)
            {
                return false;
            }

            element = items[index];
            return true;
        }

        internal static string[] ParseList(string value) =>
            value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    }
}
