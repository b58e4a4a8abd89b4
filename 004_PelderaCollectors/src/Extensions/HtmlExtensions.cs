/*
 * Parses an HTML string with HtmlAgilityPack and returns the nodes matching an XPath expression.
 */
using System;
using System.Xml.XPath;
using HtmlAgilityPack;

namespace Peldera.Collectors.Extensions
{
    public static class HtmlExtensions
    {
        public static HtmlNodeCollection GetHtmlNodesFromXpath(this string content, string xPathExpression)
        {
            try
            {
                HtmlDocument htmlDocument = new HtmlDocument();
                htmlDocument.LoadHtml(content);

                XPathExpression expression = XPathExpression.Compile(xPathExpression);
            
                // SelectNodes returns null rather than an empty collection when nothing matches,
                // so callers must check for null.
                return htmlDocument.DocumentNode.SelectNodes(expression);
            }
            catch (Exception ex)
            {
                // Failures such as an invalid XPath are written to the console and rethrown with
                // their original stack trace.
                Console.WriteLine(ex);
                throw;
            }
        }
    }
}
