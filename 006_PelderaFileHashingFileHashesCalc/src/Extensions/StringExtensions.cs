using System.Text;

namespace Peldera.FileHashing.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// SHA-1 of the UTF-8 bytes of the text, as lower-case hex.
        /// </summary>
        public static string CalculateSha1(this string value) =>
            Encoding.UTF8.GetBytes(value).CalculateSha1();
    }
}
