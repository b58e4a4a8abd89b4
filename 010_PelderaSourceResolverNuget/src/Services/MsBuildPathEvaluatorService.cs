/*
 * Decides whether restore must go through an MSBuild DLL, and finds that DLL. MsBuildRequired
 * compares the version reported by `dotnet --info` with 6.0.202. MsBuildDllPath parses `dotnet
 * --list-sdks`, picks the highest installed SDK not above 6.0.202 and returns the MSBuild.dll path
 * inside it. Both commands are run through the executor that is passed in, which is the
 * NugetCommandExecutor that creates this service.
 */
using System.IO.Abstractions;
using System.Text.RegularExpressions;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;

namespace Peldera.SourceResolver.Nuget.Services;

public sealed class MsBuildPathEvaluatorService: IMsBuildPathEvaluatorService
{
    private readonly INugetCommandExecutor _commandExecutor;
    private readonly IFileSystem _fileSystem;
    private readonly DotNetInfoService _dotNetInfoService;
    private const string MsBuildDllFilename = "MSBuild.dll";

    /// <summary>
    /// This threshold is used two ways: an SDK version above it makes MsBuildRequired true, and
    /// only SDKs at or below it are candidates for the DLL.
    /// </summary>
    private static readonly Version MsBuildSdkMaxAvailableVersion = new(6, 0, 202);

    /// <summary>
    /// For "7.0.100-preview.1 [/usr/share/dotnet/sdk]", version is "7.0.100", `\S*` skips
    /// "-preview.1", and path is "/usr/share/dotnet/sdk".
    /// </summary>
    private static readonly Regex DotnetListSdksPattern
        = new("(?<version>\\d+(\\.\\d+)*)\\S*\\s+\\[(?<path>[^\\]]*)\\]", RegexOptions.Compiled);

    /// <summary>
    /// Holds the found DLL path; a value stored in an AsyncLocal is seen only by its own
    /// asynchronous flow and not by other flows.
    /// </summary>
    private readonly AsyncLocal<string> _msBuildDllPath;

    public MsBuildPathEvaluatorService(INugetCommandExecutor commandExecutor, IFileSystem fileSystem)
    {
        _commandExecutor = commandExecutor;
        _dotNetInfoService = new DotNetInfoService(commandExecutor, fileSystem);
        _fileSystem = fileSystem;
        _msBuildDllPath = new AsyncLocal<string>();
    }

    public async Task<bool> MsBuildRequired()
    {
        var version = await _dotNetInfoService.GetDotNetVersion();
        // An unparseable version, such as the empty string or "7.0.100-preview.1", gives false.
        // "8.0.100" gives true, and "6.0.202" gives false because the comparison is strictly
        // greater.
        return Version.TryParse(version, out var parsedVersion) && parsedVersion > MsBuildSdkMaxAvailableVersion;
    }

    public async Task<string> MsBuildDllPath()
    {
        if (_msBuildDllPath.Value != null)
        {
            return _msBuildDllPath.Value;
        }

        var listSdksResult = await _commandExecutor.GetDotNetListSdks();

        if (listSdksResult.ExitCode != 0)
        {
            throw new PrerequisiteException("dotnet --list-sdks failed", ResolvingModuleType.Nuget);
        }

        // Each SDK line such as "6.0.202 [/usr/share/dotnet/sdk]" maps version 6.0.202 to
        // /usr/share/dotnet/sdk/6.0.202. The version key is only the numeric part, so a preview
        // suffix is dropped; SDKs with the same numeric part are kept once.
        var sdkVersionAndPath =
            listSdksResult.Output.Split('\n')
                          .Select(s => s.Trim())
                          .SelectMany(s => DotnetListSdksPattern.Matches(s))
                          .DistinctBy(m => new Version(m.Groups["version"].Value))
                          .ToDictionary(
                              m => new Version(m.Groups["version"].Value),
                              m => _fileSystem.Path.Combine(m.Groups["path"].Value,
                                                            m.Groups["version"].Value));
        // Keys are sorted ascending and taken while at most 6.0.202, so the last is the highest
        // qualifying one. For 3.1.416, 6.0.100 and 7.0.100 this picks 6.0.100.
        var maxAvailableVersion =
            sdkVersionAndPath.Keys.Order()
                             .TakeWhile(v => v <= MsBuildSdkMaxAvailableVersion)
                             .LastOrDefault();

        // No installed SDK is at or below the threshold; the null is not stored, so the next call
        // runs the command again.
        if (maxAvailableVersion == null)
        {
            return null;
        }

        // For example, "/usr/share/dotnet/sdk/6.0.100/MSBuild.dll".
        _msBuildDllPath.Value = _fileSystem.Path.Combine(sdkVersionAndPath[maxAvailableVersion],
                                                         MsBuildDllFilename);

        return _msBuildDllPath.Value;
    }
}
