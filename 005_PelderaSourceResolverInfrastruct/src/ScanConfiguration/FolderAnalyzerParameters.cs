/*
 * Holds three file-pattern sets (exclude, user exclude and include), each starting empty rather
 * than null.
 */
namespace Peldera.SourceResolver.Infrastructure.ScanConfiguration;

public sealed class FolderAnalyzerParameters
{
    public ScanFilePattern ExcludePattern { get; set; } = new();

    public ScanFilePattern UserExcludePattern { get; set; } = new();

    public ScanFilePattern IncludePattern { get; set; } = new();
}
