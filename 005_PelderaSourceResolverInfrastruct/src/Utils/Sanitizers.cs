/*
 * When parameter sanitization is on, removes each dependency's extra scan arguments if they
 * contain characters outside an allowed set. It logs each removal at debug level and returns the
 * same object it changed.
 */
using System.Text.RegularExpressions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.Infrastructure.Utils;

public static class Sanitizers
{
    /// <summary>
    /// Allows letters, digits, whitespace and _ - = + * . , : ' " / \. At least one character is
    /// required, so an empty string is rejected.
    /// </summary>
    private static readonly Regex SanitizeParameterRegex = new (
        pattern: "^[0-9A-Za-z\\s_\\-=+*.,:\\'\\u0022\\/\\\\]+$",
        RegexOptions.Compiled);

    public static IScanArguments SanitizeScanArguments(
        IScanArguments scanArguments,
        IExtendedLogger logger)
    {
        if (!scanArguments.ParameterSanitization)
        {
            return scanArguments;
        }

        foreach (var (dependency, parameters) in scanArguments.AdditionalScanArguments)
        {
            if (!SanitizeParameterRegex.IsMatch(parameters))
            {
                scanArguments.AdditionalScanArguments.Remove(dependency);
                logger.Debug($"Invalid {dependency} optional arguments: {parameters}");
            }
        }

        return scanArguments;
    }
}
