/*
 * Common shape of a lock-file pin that lets the parser handle both JSON formats alike.
 */
namespace Peldera.SourceResolver.SwiftPm.Parser.LockFile;

public interface IReportLockFilePin
{
    public string? Package { get; set; }
    public string? RepositoryUrl { get; set; }
    public ReportLockFileState State { get; set; }
    public bool IsDirect { get; set; }
}
