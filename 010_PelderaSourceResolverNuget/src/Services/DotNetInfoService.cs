/*
 * Runs `dotnet --info` through the command executor and pulls two values out of its text output
 * with regexes: the SDK version and the base path, which is turned into a packs folder path two
 * levels above it. Each public call runs the command again, and nothing is cached. When a pattern
 * finds no match, the empty string is returned instead of an exception being thrown.
 */
using System.IO.Abstractions;
using System.Text.RegularExpressions;

namespace Peldera.SourceResolver.Nuget.Services;

public sealed class DotNetInfoService : IDotNetInfoService
{
    private const string VersionGroupKey = "version";
    private const string PathGroupKey = "path";

    /// <summary>
    /// Each group captures the rest of the line after the label, because `.` does not match a
    /// newline; a trailing carriage return is still captured and is removed by the later Trim. Only
    /// the first match in the output is used.
    /// </summary>
    private const string StringRegexDotNetVersionExtractor = "Version:\\s+(?<version>.+)";
    private const string StringRegexDotNetPathExtractor = "Base Path:\\s+(?<path>.+)";

    private readonly Regex _regexDotNetVersionExtractor;
    private readonly Regex _regexDotNetPathExtractor;
    private readonly INugetCommandExecutor _nugetCommandExecutor;
    private readonly IFileSystem _fileSystem;

    public DotNetInfoService(INugetCommandExecutor nugetCommandExecutor, IFileSystem fileSystem)
    {
        _regexDotNetVersionExtractor = new Regex(StringRegexDotNetVersionExtractor, RegexOptions.Compiled);
        _regexDotNetPathExtractor = new Regex(StringRegexDotNetPathExtractor, RegexOptions.Compiled);
        _nugetCommandExecutor = nugetCommandExecutor;
        _fileSystem = fileSystem;
    }

    public async Task<string> GetDotNetVersion()
    {
        var commandResult = await _nugetCommandExecutor.GetDotNetInfo();
        return ExtractGroupFromRegexMatch(_regexDotNetVersionExtractor, commandResult.Output, VersionGroupKey).Trim();
    }

    public async Task<string> GetDotNetPacksFolder()
    {
        var commandResult = await _nugetCommandExecutor.GetDotNetInfo();

        var basePath = ExtractGroupFromRegexMatch(_regexDotNetPathExtractor, commandResult.Output, PathGroupKey).Trim();
        // For a base path of "/usr/share/dotnet/sdk/6.0.202/", combining with "..", ".." and
        // resolving gives "/usr/share/dotnet", so the result is "/usr/share/dotnet/packs". An
        // empty base path resolves against the process's current directory.
        basePath = _fileSystem.Path.GetFullPath(_fileSystem.Path.Combine(basePath, "..", ".."));
        basePath = _fileSystem.Path.Combine(basePath, "packs");
        return basePath.Trim();
    }

    private static string ExtractGroupFromRegexMatch(Regex regex, string input, string group)
    {
        var match = regex.Match(input);
        // A failed match and an absent group both yield the empty string.
        return match.Success ? match.Groups[group].Value : string.Empty;
    }
}
