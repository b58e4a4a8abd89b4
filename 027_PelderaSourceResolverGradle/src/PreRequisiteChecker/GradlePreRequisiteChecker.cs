/*
 * Runs prerequisite commands in order until one passes, applying each failed step's fallback
 * before trying the next. It returns the Gradle version parsed from the passing step's output.
 * Only a failure of the last step throws PrerequisiteException. An empty string means no version
 * was parsed or no prerequisites were given.
 */
using System.Text.RegularExpressions;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;

namespace Peldera.SourceResolver.Gradle.PreRequisiteChecker;

public sealed class GradlePreRequisiteChecker
{
    /// <summary>
    /// Needs a platform newline on both sides, so output containing a line 'Gradle 8.5' yields the
    /// version '8.5'.
    /// </summary>
    private static readonly Regex VersionMatcher = new(
        $"{Environment.NewLine}Gradle (?<version>.*){Environment.NewLine}",
        RegexOptions.Compiled);
    
    private readonly IPreRequisite[] _preRequisites;
    private readonly IExtendedLogger _logger;

    public GradlePreRequisiteChecker(IExtendedLogger logger, params IPreRequisite[] preRequisites)
    {
        _preRequisites = preRequisites;
        _logger = logger;
    }
    
    public async Task<string> Check()
    {
        for (var index = 0; index < _preRequisites.Length; index++)
        {
            var preRequisite = _preRequisites[index];
            var result = await preRequisite.ExecuteCommand(preRequisite.Command);
            
            // The last step has nothing after it to fall back on, so its failure is fatal and
            // carries the command, error and output.
            if (preRequisite.FailCondition(result) && index + 1 == _preRequisites.Length)
            {
                throw new PrerequisiteException(
                    "Could not install the required gradle wrapper version",
                    ResolvingModuleType.Gradle,
                    preRequisite.Command,
                    result.Error,
                    result.Output);
            }
            
            if (preRequisite.FailCondition(result))
            {
                // A failed non-final step only applies its fallback, if it has one, and the loop
                // moves on.
                preRequisite.Fallback?.Apply();
            }
            else
            {
                // The first passing step ends the loop, even when no version can be parsed from
                // its output.
                var wrapperVersion = CollectWrapperVersion(result.Output);
                if (wrapperVersion.IsNullOrEmpty())
                {
                    _logger.Info("Unable to collect the wrapper version.");
                }
                return wrapperVersion;
            }
        }

        // Reached only when no prerequisites were given, since any pass returns and a failure of
        // the last step throws.
        _logger.Info("Unable to collect the wrapper version.");
        return string.Empty;
    }

    private static string CollectWrapperVersion(string output)
    {
        var match = VersionMatcher.Match(output);
        
        if (!match.Success) return string.Empty;
        
        if (!match.Groups["version"].Success) return string.Empty;
        
        return match.Groups["version"].Value;
    }
}
