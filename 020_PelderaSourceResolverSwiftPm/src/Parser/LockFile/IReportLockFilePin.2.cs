namespace Peldera.SourceResolver.SwiftPm.Parser.LockFile;

/// <summary>
/// One pinned package entry read from the lock file.
/// </summary>
public interface IReportLockFilePin
{
    string? Package { get; set; }
    string? RepositoryUrl { get; set; }
    ReportLockFileState State { get; set; }
    bool IsDirect { get; set; }
}
