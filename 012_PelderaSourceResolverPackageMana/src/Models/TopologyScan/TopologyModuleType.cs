/*
 * Kinds of project a topology scan recognizes, with Unknown as the default.
 */
namespace Peldera.SourceResolver.PackageManagersDomain.Models.TopologyScan;

public enum TopologyModuleType
{
    Unknown,
    CSharp
}
