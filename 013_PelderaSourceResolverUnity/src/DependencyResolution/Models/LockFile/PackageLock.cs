/*
 * Shape of the lock file. Only the top-level dependencies object is read, mapping package names to
 * entries, and it stays empty when that property is missing.
 */
using System.Text.Json.Serialization;

namespace Peldera.SourceResolver.Unity.DependencyResolution.Models.LockFile;

public sealed class PackageLock
{
    [JsonInclude]
    [JsonPropertyName("dependencies")]
    public IDictionary<string, PackageLockDependencyEntry> Dependencies = new Dictionary<string, PackageLockDependencyEntry>();
}
