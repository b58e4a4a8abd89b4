/*
 * Maven helpers: the resolver executable name, a test-scope check, and creation of a uniquely
 * named local repository folder.
 */
namespace Peldera.SourceResolver.Maven;

internal static class MavenResolution
{
    internal const string MavenResolverExecutable = "maven-resolver";

    private const string DevelopmentScopeName = "test";

    internal static bool IsDevelopmentScope(this string scope)
    {
        // Case-insensitive, so "Test" counts; a null scope returns false.
        return DevelopmentScopeName.Equals(scope, StringComparison.InvariantCultureIgnoreCase);
    }

    public static DisposableFolder GetLocalRepository(string projectPath, IExtendedLogger logger, IFileSystem fileSystem, IOperatingSystemProvider operatingSystemProvider)
    {
        // A random name such as "ab12cd34.xyz" gives the folder "maven-repository-ab12cd34" under
        // projectPath.
        var repoFolder = fileSystem.Path.Combine(projectPath, "maven-repository-" + fileSystem.Path.GetFileNameWithoutExtension(fileSystem.Path.GetRandomFileName()));
        return new DisposableFolder(repoFolder, logger, operatingSystemProvider, fileSystem);
    }
}
