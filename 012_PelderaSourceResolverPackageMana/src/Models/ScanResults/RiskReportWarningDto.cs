/*
 * Warning code and the file it concerns, both plain settable strings.
 */
namespace Peldera.SourceResolver.PackageManagersDomain.Models.ScanResults;

public sealed class RiskReportWarningDto
{
    public string WarningCode { get; set; }
    public string AffectedFile { get; set; }
}
