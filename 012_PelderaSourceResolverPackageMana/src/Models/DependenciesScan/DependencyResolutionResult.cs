/*
 * Common fields of a resolved manifest: file, resolving module, status and message, with both
 * enums written as their names.
 */
using Newtonsoft.Json;

namespace Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

[JsonConverter(typeof(DependencyResolutionResultConverter))]
public abstract class DependencyResolutionResult
{
    public string PackageManagerFile { get; set; }
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public ResolvingModuleType ResolvingModuleType { get; set; }
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public DependencyResolverStatus DependencyResolverStatus { get; set; }
    public string Message { get; set; }
}
