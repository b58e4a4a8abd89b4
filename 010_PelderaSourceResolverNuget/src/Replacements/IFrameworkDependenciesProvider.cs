/*
 * Returns a string-to-string dictionary of framework dependencies for a platform; useResources
 * defaults to true.
 */
using Peldera.SourceResolver.Nuget.TargetFramework;

namespace Peldera.SourceResolver.Nuget.Replacements;

public interface IFrameworkDependenciesProvider
{
    Task<IDictionary<string, string>> GetFrameworkDependencies(DotNetPlatform dotNetPlatform, bool useResources = true);
}
