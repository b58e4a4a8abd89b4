/*
 * Lists the .NET platforms the resolver tells apart: .NET Framework versions, .NET 5 to 7, .NET
 * Core App and .NET Standard.
 */
namespace Peldera.SourceResolver.Nuget.TargetFramework;

public enum DotNetPlatform
{
    /// <summary>
    /// Unknown is first, so it has value 0 and is the default of the enum.
    /// </summary>
    Unknown,
    Net11,
    Net20,
    Net35,
    Net40,
    Net403,
    Net45,
    Net451,
    Net452,
    Net46,
    Net461,
    Net462,
    Net47,
    Net471,
    Net472,
    Net48,
    Net50,
    Net60,
    Net70,
    NetCoreApp10,
    NetCoreApp11,
    NetCoreApp20,
    NetCoreApp21,
    NetCoreApp22,
    NetCoreApp30,
    NetCoreApp31,
    NetStandard10,
    NetStandard11,
    NetStandard12,
    NetStandard13,
    NetStandard14,
    NetStandard15,
    NetStandard16,
    NetStandard20,
    NetStandard21
}
