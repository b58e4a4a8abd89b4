/*
 * Maps target framework text to a DotNetPlatform, with a separate method for legacy-format text.
 */
namespace Peldera.SourceResolver.Nuget.TargetFramework;

public interface ITargetFrameworkProvider
{
    DotNetPlatform UniformedTargetFramework(string targetFramework);

    DotNetPlatform UniformedLegacyTargetFramework(string targetFramework);
}
