using System.Collections.Generic;

namespace ScaAppClient;

internal static class TagsParser
{
    /// <summary>
    /// Splits each tag on ':'. For example, "env:prod" maps to ("env", "prod") and "env" maps to
    /// ("env", null). Text after a second colon is dropped, and a repeated key keeps its last value.
    /// </summary>
    public static Dictionary<string, string> Parse(IEnumerable<string> tags)
    {
        var tagsDictionary = new Dictionary<string, string>();
        foreach (var tag in tags)
        {
            var splitTag = tag.Split(':');
            var key = splitTag[0];
            string value = null;
            if (splitTag.Length > 1)
            {
                value = splitTag[1];
            }

            tagsDictionary[key] = value;
        }

        return tagsDictionary;
    }
}
