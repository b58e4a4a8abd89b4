/*
 * Per-file options for the CocoaPods resolver. A null or empty LockFile makes the resolver
 * generate Podfile.lock in the manifest's directory.
 */
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.CocoaPods;

public sealed class CocoaPodsResolveOptions : ResolveOptions
{
    public string? ManifestFile { get; }
    public string? LockFile { get; }
    
    public CocoaPodsResolveOptions(string? manifestFile, string? lockFile) : base(DependencyType.COCOAPODS, nameof(CocoaPodsDependencyResolver))
    {
        ManifestFile = manifestFile;
        LockFile = lockFile;
    }
}
