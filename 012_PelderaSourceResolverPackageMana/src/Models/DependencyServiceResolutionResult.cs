/*
 * Generic holder for the dependencies found in one manifest, plus a flag for an incomplete result.
 * Defaults are an empty immutable list and false, so a new instance reports no dependencies and no
 * partial result.
 */
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Peldera.SourceResolver.PackageManagersDomain.Models;

public class DependencyServiceResolutionResult<TDependency> : IManifestFileResolveParams
{
    public IReadOnlyCollection<TDependency> Dependencies { get; set; } = ImmutableList<TDependency>.Empty;

    public bool IsPartialResult { get; set; } = false;
    public string ManifestFileRelativePath { get; set; }

    /// <summary>
    /// Lets callers write var (deps, partial) = result; the three-value overload also returns the
    /// path.
    /// </summary>
    public void Deconstruct(out IReadOnlyCollection<TDependency> dependencies, out bool isPartialResult)
    {
        dependencies = Dependencies;
        isPartialResult = IsPartialResult;
    }

    public void Deconstruct(out IReadOnlyCollection<TDependency> dependencies, out bool isPartialResult,
        out string manifestFileRelativePath)
    {
        dependencies = Dependencies;
        isPartialResult = IsPartialResult;
        manifestFileRelativePath = ManifestFileRelativePath;
    }
}
