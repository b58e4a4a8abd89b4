/*
 * Mutable record of one scan. StartTime defaults to the UTC moment of construction, while EndTime
 * stays null unless an initializer sets it.
 */
using System;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.Infrastructure.ScanMetadata;

public sealed class ScanMetadata
{
    public DateTime? EndTime { get; init; }

    public string ScanPath { get; set; }

    public string PackageType { get; set; }

    public string PackageName { get; set; }

    public string PackageVersion { get; set; }

    public DateTime StartTime { get; init; } = DateTime.UtcNow;

    public ScanArguments ScanArguments { get; set; } = new ();
}
