/*
 * Immutable description of one scanned file: its relative path, its size and its fingerprints.
 */
using System.Collections.Generic;
using Peldera.Infra;
using Newtonsoft.Json;
using Peldera.SourceResolver.Infrastructure.ScanMetadata.Fingerprints;

namespace Peldera.SourceResolver.Infrastructure.ScanMetadata;

public sealed class FileMetadata
{
    /// <summary>
    /// Newtonsoft uses this constructor when deserializing. Only relativePath is checked, so
    /// fingerprints may arrive as null.
    /// </summary>
    [JsonConstructor]
    public FileMetadata(string relativePath, long size, IReadOnlyCollection<Fingerprint> fingerprints)
    {
        Ensure.NotNullOrWhitespace(nameof(relativePath), relativePath);

        RelativePath = relativePath;
        Size = size;
        Fingerprints = fingerprints;
    }

    public string RelativePath { get; }

    public long Size { get; }

    public IReadOnlyCollection<Fingerprint> Fingerprints { get; }
}
