/*
 * Tells whether MSBuild is needed and gives its DLL path, which may be null.
 */
namespace Peldera.SourceResolver.Nuget.Services;

public interface IMsBuildPathEvaluatorService
{
    Task<bool> MsBuildRequired();
    Task<string?> MsBuildDllPath();
}
