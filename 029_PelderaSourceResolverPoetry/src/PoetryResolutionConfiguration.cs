/*
 * Declares the two file names this resolver scans for, the same names both analyzers filter on.
 */
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.Poetry;

public sealed class PoetryResolutionConfiguration : IResolutionConfiguration
{
    public ScanFilePattern SupportedFilePatterns => new("pyproject.toml", "poetry.lock");
}
