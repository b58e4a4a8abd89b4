/*
 * Removes every character the platform disallows in file names, one Replace pass per character.
 */
using System.IO;
using System.Linq;

namespace ScaResolver.Utils;

public static class Sanitizers
{
    public static string SanitizeFileName(this string file)
    {
        return Path.GetInvalidFileNameChars()
            .Aggregate(file, (s, c) => s.Replace(c.ToString(), string.Empty));
    }
}
