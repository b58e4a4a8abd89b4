/*
 * Holds one parsed Yarn lockfile entry: version, resolved location, integrity, usage flags and
 * dependency names.
 */
namespace Peldera.SourceResolver.Yarn.DependencyProvider;

using Peldera.Infra;
using Newtonsoft.Json;

public sealed class YarnPackageLockDependency
{
    public YarnPackageLockDependency()
    {
        IsDevelopment = false;
        IsProd = false;
        // Each instance gets a fresh Guid, so entries with identical data still differ by NodeId.
        NodeId = Guid.NewGuid();
    }

    public Guid NodeId { get; }

    public string Version { get; set; }
    public string Resolved { get; set; }
    public string Integrity { get; set; }
    public bool IsDirect { get; set; }

    public bool IsProd { get; set; }

    public bool IsDevelopment { get; set; }

    public List<string> Dependencies { get; set; }

    public List<string> OptionalDependencies { get; set; }

    /// <summary>
    /// Regular dependencies come before optional ones, and a new list is built on every read.
    /// </summary>
    public IEnumerable<string> AllDependencies => Dependencies.EmptyIfNull()
        .Concat(OptionalDependencies.EmptyIfNull())
        .ToList();
}
