/*
 * JSON model of a Bower package entry. Name and Version are private but still bound by
 * Newtonsoft.Json through JsonProperty. When Latest is set, name, version and both dependency maps
 * come from it, recursively, and this entry's own values are ignored. ToResolvedDependencyV2 turns
 * the entry into a Bower dependency record with a new random id on every call.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Newtonsoft.Json;

namespace Peldera.SourceResolver.Bower.Models;

[SuppressMessage("", "S1068:Unused \"private\" fields should be removed",
    Justification = "The unused component is informative although not present in the code nor logic")]
[SuppressMessage("", "CA2227:Collection properties should be read only",
    Justification = "Model class needs default constructor")]
public sealed class PackageInfo
{
    [JsonProperty] private string? Name { get; set; }

    [JsonProperty] private string? Version { get; set; }

    public bool IsDirect { get; set; }

    public bool IsDevelopment { get; set; }

    public PackageInfo? Latest { get; set; }

    public Dictionary<string, string>? Dependencies { get; set; }
    public Dictionary<string, string>? DevDependencies { get; set; }

    public Dictionary<string, string>? GetDependencies()
    {
        if (Latest is not null)
        {
            return Latest.GetDependencies();
        }

        return Dependencies;
    }

    public Dictionary<string, string>? GetDevDependencies()
    {
        if (Latest is not null)
        {
            return Latest.GetDevDependencies();
        }

        return DevDependencies;
    }

    public string GetName()
    {
        // The name comes from Latest when present, otherwise from the trimmed Name.
        return Latest?.GetName() ?? Name?.Trim();
    }

    public string GetVersion()
    {
        // A missing version falls back to "latest"; " 1.2.0 " is returned as "1.2.0".
        return Latest?.GetVersion() ?? Version?.Trim() ?? "latest";
    }

    public ResolvedDependencyV2 ToResolvedDependencyV2()
    {
        return new ResolvedDependencyV2(
            Guid.NewGuid(),
            GetName(),
            GetVersion(),
            IsDirect,
            IsDevelopment,
            ResolvingModuleType.Bower
        );
    }
}
