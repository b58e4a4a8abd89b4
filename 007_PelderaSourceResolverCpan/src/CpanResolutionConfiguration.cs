/*
 * Declares cpanfile and cpanfile.snapshot as the file names CPAN resolution supports.
 */
namespace Peldera.SourceResolver.Cpan;

using Infrastructure.ScanConfiguration;
using PackageManagersDomain.DependencyResolution;

public class CpanResolutionConfiguration : IResolutionConfiguration
{
    public ScanFilePattern SupportedFilePatterns { get; } = new(new[] { "cpanfile", "cpanfile.snapshot" });
}
