/*
 * Topology resolving setup: supported file patterns, resolve options for each file keyed by a
 * string, and a list of files to ignore.
 */
using System.Collections.Generic;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;

namespace Peldera.SourceResolver.PackageManagersDomain.TopologyResolution;

public interface ITopologyResolvingConfiguration
{
    ScanFilePattern SupportedFilePatterns { get; }
    Dictionary<string, ITopologyResolveOptions> FileResolveConfigurations { get; }
    List<string> IgnoreFiles { get; }
}
