/*
 * Orders pom.xml paths from shallowest to deepest, keeping the input order among paths of equal
 * depth.
 */
namespace Peldera.SourceResolver.Maven;

internal static class MavenFilePathExtensions
{
    public static string[] OrderByPathHierarchy(this IEnumerable<string> pomFilePaths)
    {
        Ensure.That(nameof(pomFilePaths), pomFilePaths.All(x => x.Contains("pom.xml", StringComparison.CurrentCultureIgnoreCase)));

        // Depth is the count of non-empty segments: "a/pom.xml" (2) sorts after "pom.xml" (1).
        return pomFilePaths
            .GroupBy(inputItem => inputItem.Split(Path.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries).Length)
            .OrderBy(x => x.Key)
            .SelectMany(x => x)
            .ToArray();
    }
}
