/*
 * Contract that asynchronously builds a dependency resolution configuration from file paths
 * relative to a base directory.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

public interface IResolveOptionsAnalyzer
{
    public Task<DependencyResolutionConfiguration> GenerateResolveOptions(IEnumerable<string> relativeFilePaths,string baseDirectory);
}
