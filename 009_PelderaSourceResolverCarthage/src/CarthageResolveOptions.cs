/*
 * Per-file options for Carthage that fix the dependency type and resolver name, and record the
 * manifest path, a private flag, and whether resolution is skipped because a Cartfile.resolved
 * sits beside it.
 */
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.Carthage
{
    public class CarthageResolveOptions : ResolveOptions
    {
        public string ManifestFile { get; }
        public bool IsPrivate { get; }
        public bool FileShouldNotBeResolved { get; }

        public CarthageResolveOptions(string manifestFile, bool isPrivate, bool fileShouldNotBeResolved = false) : base(DependencyType.CARTHAGE, "CarthageDependencyResolver")
        {
            ManifestFile = manifestFile;
            IsPrivate = isPrivate;
            FileShouldNotBeResolved = fileShouldNotBeResolved;
        }
    }
}
