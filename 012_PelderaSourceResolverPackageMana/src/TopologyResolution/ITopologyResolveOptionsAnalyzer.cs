/*
 * Contract that asynchronously builds a topology resolving configuration from file paths relative
 * to a base directory and from the scan arguments.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.PackageManagersDomain.TopologyResolution;

public interface ITopologyResolveOptionsAnalyzer
{
    public Task<ITopologyResolvingConfiguration> GenerateResolveOptions(IEnumerable<string> relativeFilePaths, string baseDirectory, IScanArguments scanArguments);
}
