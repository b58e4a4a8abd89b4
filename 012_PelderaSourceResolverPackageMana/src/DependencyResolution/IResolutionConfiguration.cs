/*
 * Exposes the file patterns that a resolution configuration declares it supports.
 */
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;

namespace Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

public interface IResolutionConfiguration
{
    ScanFilePattern SupportedFilePatterns { get; }
}
