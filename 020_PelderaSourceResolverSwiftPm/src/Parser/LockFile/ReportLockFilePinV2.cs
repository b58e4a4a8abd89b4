/*
 * Pin as written in format 2 and 3 lock files, where identity and location replace package and
 * repository URL.
 */
using Newtonsoft.Json;

namespace Peldera.SourceResolver.SwiftPm.Parser.LockFile;

public sealed class ReportLockFilePinV2 : IReportLockFilePin
{
    [JsonProperty(PropertyName = "identity")]
    public string Package { get; set; }

    [JsonProperty(PropertyName = "location")]
    public string RepositoryUrl { get; set; }

    [JsonProperty(PropertyName = "state")]
    public ReportLockFileState State { get; set; }

    /// <summary>
    /// Set to true by the parser after reading.
    /// </summary>
    public bool IsDirect { get; set; }
}
