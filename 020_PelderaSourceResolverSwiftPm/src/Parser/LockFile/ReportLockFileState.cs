/*
 * Pinned branch, revision and version of one lock-file package.
 */
using System.Text.Json.Serialization;

namespace Peldera.SourceResolver.SwiftPm.Parser.LockFile;

public sealed class ReportLockFileState
{
    [JsonPropertyName("branch")]
    public string Branch { get; set; }

    [JsonPropertyName("revision")]
    public string Revision { get; set; }

    /// <summary>
    /// Stays "undefined" when the key is absent; an explicit null lets the parser fall back to
    /// Branch.
    /// </summary>
    [JsonPropertyName("version")]
    public string Version { get; set; } = "undefined";
}
