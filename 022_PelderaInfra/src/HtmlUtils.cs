/*
 * Removes every span from '<' to the nearest '>', even across line breaks, leaving only the text.
 */
using System.Text.RegularExpressions;

namespace Peldera.Infra
{
    public static class HtmlUtils
    {
        private const string HtmlTagRegEx = "<.*?>";

        public static string StripHtmlTags(string htmlPage)
        {
            return Regex.Replace(htmlPage, HtmlTagRegEx, "", RegexOptions.Singleline);
        }
    }
}
