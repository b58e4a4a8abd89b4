/*
 * Reports the installed dotnet version and packs folder; either may be null.
 */
namespace Peldera.SourceResolver.Nuget.Services;

public interface IDotNetInfoService
{
    Task<string?> GetDotNetVersion();
    Task<string?> GetDotNetPacksFolder();
}
