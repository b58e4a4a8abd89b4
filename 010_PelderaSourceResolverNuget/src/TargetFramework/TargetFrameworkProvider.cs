/*
 * Normalizes .NET target framework strings to DotNetPlatform values. UniformedTargetFramework
 * takes the long form such as ".NETFramework,Version=v4.7.2" and splits it into family and
 * version. It pulls the version after the last 'v' with a regex and looks it up in a per-family
 * table. A string without a comma goes to UniformedLegacyTargetFramework, which handles short
 * monikers like "netcoreapp3.1" or "net472" by stripping the family prefix and reusing the same
 * tables. Unrecognized input yields Unknown rather than an error.
 */
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using System.Text.RegularExpressions;

namespace Peldera.SourceResolver.Nuget.TargetFramework;

public sealed class TargetFrameworkProvider : ITargetFrameworkProvider
{
    /// <summary>
    /// Greedy .* backtracks to the last 'v', and the version group then takes the rest up to any
    /// '/'. "Version=v4.7.2" gives "4.7.2"; text without a 'v' fails to match.
    /// </summary>
    private const string RegexVersionExtractor = @".*v(?<version>[^\/]*)";
    private readonly Regex _regexVersionExtractor;
    private readonly IExtendedLogger _logger;


    public TargetFrameworkProvider(IExtendedLogger logger)
    {
        _logger = logger;
        // Compiled once per provider instance and reused by each call.
        _regexVersionExtractor = new Regex(RegexVersionExtractor, RegexOptions.Compiled);
    }

    public DotNetPlatform UniformedTargetFramework(string targetFramework)
    {
        _logger.Info($"Target Framework defined: {targetFramework}");
        if (targetFramework.IsNullOrEmpty())
        {
            return DotNetPlatform.Unknown;
        }

        var frameworkParts = targetFramework.Split(',');

        // A single part means a short moniker such as "net6.0".
        if (frameworkParts is not null && frameworkParts.Length == 1)
            return UniformedLegacyTargetFramework(targetFramework);

        // More than two parts, e.g. a trailing ",Profile=Client", is rejected as Unknown with a
        // warning.
        if (frameworkParts is null || frameworkParts.Length != 2)
        {
            _logger.Warning($"Unable to collect Nuget target framework: {targetFramework}");
            return DotNetPlatform.Unknown;
        }

        var frameworkVersion = GetCleanVersion(frameworkParts[1]);

        // Family names are compared exactly and case-sensitively; any other family, or a version
        // missing from its table, gives Unknown.
        var frameworkUniformed = frameworkParts[0] switch
        {
            ".NETCoreApp" => HandleNetCoreAppFramework(frameworkVersion),
            ".NETStandard" => HandleNetStandardFramework(frameworkVersion),
            ".NETFramework" => HandleNetFramework(frameworkVersion),
            _ => DotNetPlatform.Unknown
        };

        return frameworkUniformed;
    }

    public DotNetPlatform UniformedLegacyTargetFramework(string targetFramework)
    {
        if (targetFramework.IsNullOrEmpty())
            return DotNetPlatform.Unknown;

        // Order matters: "netcoreapp" and "netstandard" both contain "net", so they are checked
        // before the generic net branch.
        if (targetFramework.Contains("netcoreapp"))
            return HandleNetCoreAppFrameworkLegacy(targetFramework);

        if (targetFramework.Contains("netstandard"))
            return HandleNetStandardFrameworkLegacy(targetFramework);

        // These need exact matches because the generic branch would turn "net6.0" into "60", which
        // the framework table does not list, giving Unknown.
        if ("net5.0".Equals(targetFramework))
            return DotNetPlatform.Net50;

        if ("net6.0".Equals(targetFramework))
            return DotNetPlatform.Net60;

        if("net7.0".Equals(targetFramework))
            return DotNetPlatform.Net70;

        // Anything else containing "net" is treated as .NET Framework, e.g. "net4.7.2" and
        // "net472" both end as Net472.
        if (targetFramework.Contains("net"))
            return HandleNetFrameworkLegacy(targetFramework);

        return DotNetPlatform.Unknown;
    }

    private string GetCleanVersion(string frameworkVersion)
    {
        var match = _regexVersionExtractor.Match(frameworkVersion);

        // No 'v' in the text yields an empty version, which every table maps to Unknown.
        if (!match.Success)
            return string.Empty;

        return match.Groups["version"].Value;
    }

    private static DotNetPlatform HandleNetCoreAppFramework(string frameworkVersion)
    {
        return frameworkVersion switch
        {
            "1.0" => DotNetPlatform.NetCoreApp10,
            "1.1" => DotNetPlatform.NetCoreApp11,
            "2.0" => DotNetPlatform.NetCoreApp20,
            "2.1" => DotNetPlatform.NetCoreApp21,
            "2.2" => DotNetPlatform.NetCoreApp22,
            "3.0" => DotNetPlatform.NetCoreApp30,
            "3.1" => DotNetPlatform.NetCoreApp31,
            "5.0" => DotNetPlatform.Net50,
            "6.0" => DotNetPlatform.Net60,
            "7.0" => DotNetPlatform.Net70,
            _ => DotNetPlatform.Unknown
        };
    }

    private static DotNetPlatform HandleNetStandardFramework(string frameworkVersion)
    {
        return frameworkVersion switch
        {
            "1.0" => DotNetPlatform.NetStandard10,
            "1.1" => DotNetPlatform.NetStandard11,
            "1.2" => DotNetPlatform.NetStandard12,
            "1.3" => DotNetPlatform.NetStandard13,
            "1.4" => DotNetPlatform.NetStandard14,
            "1.5" => DotNetPlatform.NetStandard15,
            "1.6" => DotNetPlatform.NetStandard16,
            "2.0" => DotNetPlatform.NetStandard20,
            "2.1" => DotNetPlatform.NetStandard21,
            _ => DotNetPlatform.Unknown
        };
    }

    private static DotNetPlatform HandleNetFramework(string frameworkVersion)
    {
        // Dots are removed so that "4.6.1" and "461" reach the same case.
        frameworkVersion = frameworkVersion.Replace(".", string.Empty);
        return frameworkVersion switch
        {
            "11" => DotNetPlatform.Net11,
            "20" => DotNetPlatform.Net20,
            "35" => DotNetPlatform.Net35,
            "40" => DotNetPlatform.Net40,
            "403" => DotNetPlatform.Net403,
            "45" => DotNetPlatform.Net45,
            "451" => DotNetPlatform.Net451,
            "452" => DotNetPlatform.Net452,
            "46" => DotNetPlatform.Net46,
            "461" => DotNetPlatform.Net461,
            "462" => DotNetPlatform.Net462,
            "47" => DotNetPlatform.Net47,
            "471" => DotNetPlatform.Net471,
            "472" => DotNetPlatform.Net472,
            "48" => DotNetPlatform.Net48,
            _ => DotNetPlatform.Unknown
        };
    }

    private static DotNetPlatform HandleNetCoreAppFrameworkLegacy(string targetFramework)
        => HandleNetCoreAppFramework(targetFramework.Replace("netcoreapp", string.Empty));

    private static DotNetPlatform HandleNetStandardFrameworkLegacy(string targetFramework)
        => HandleNetStandardFramework(targetFramework.Replace("netstandard", string.Empty));

    /// <summary>
    /// Replace removes every occurrence of "net", not just the prefix.
    /// </summary>
    private static DotNetPlatform HandleNetFrameworkLegacy(string targetFramework)
        => HandleNetFramework(targetFramework.Replace("net", string.Empty));
}
