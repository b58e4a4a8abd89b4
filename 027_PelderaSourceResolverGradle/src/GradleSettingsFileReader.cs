/*
 * Reads a Gradle settings file as non-blank lines with comments removed, and searches lines for a
 * module's custom build file name set by a project(...).buildFileName assignment. The two methods
 * share no state, and GetModuleCustomBuildFileName works on any sequence of lines, such as those
 * ReadSettingsFileContent returns.
 */
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Autofac.Features.Indexed;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Gradle.PreProcessors;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;

namespace Peldera.SourceResolver.Gradle;

public sealed class GradleSettingsFileReader : IGradleSettingsFileReader
{
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;
    private readonly IPreProcessor _commentsPreprocessor;
    private readonly CancellationToken _cancellationToken;

    public GradleSettingsFileReader(IFileSystem fileSystem, IIndex<string, IPreProcessor> preProcessors, IExtendedLogger logger, ICancellationTokenProvider cancellationTokenProvider)
    {
        _fileSystem = fileSystem;
        _logger = logger;
        // Only the comments pre-processor is taken from the keyed index. The scan cancellation
        // token is captured once and used for every read.
        _commentsPreprocessor = preProcessors["CommentsPreProcessor"];
        _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();
    }

    public async Task<IEnumerable<string>> ReadSettingsFileContent(string path)
    {
        // A missing file is not an error; it yields an empty list.
        if (_fileSystem.File.Exists(path))
        {
            var settingsGradleContent = await _fileSystem.ReadFileAsync(path, _logger, _cancellationToken);
            settingsGradleContent = _commentsPreprocessor.PreProcess(settingsGradleContent);
            // Splitting on '\n' alone leaves any '\r' at line ends. Only whitespace-only lines are
            // dropped, and kept lines are not trimmed.
            return settingsGradleContent.Split('\n').Where(l => !string.IsNullOrEmpty(l.Trim()));
        }
        return new List<string>();
    }

    /// <summary>
    /// The delimiter around the path may be ', ", /, ''' or """, and the closing one must match the
    /// opening one. Any number of leading colons is allowed and case is ignored, so
    /// project(':lib').buildFileName = 'lib.gradle' matches module lib, though .buildFileName
    /// itself must appear exactly.
    /// </summary>
    public string GetModuleCustomBuildFileName(IEnumerable<string> settingsFileContent, string moduleName)
    {
        // The project path in the line must equal the module name exactly; the first matching line
        // wins. The text after the last '=' is the value.
        var customBuildFiles = settingsFileContent.Where(line => Regex.IsMatch(line, $@"Project\((?<d>'''|""""""|['""/]):*{Regex.Escape(moduleName)}\k<d>\)", RegexOptions.IgnoreCase) && line.Contains(".buildFileName")).Select(line => line.Split("=").LastOrDefault());
        var buildFileName = customBuildFiles.FirstOrDefault();
        // Single and double quotes become spaces and are trimmed away, e.g. " 'lib.gradle'" becomes
        // "lib.gradle". Returns empty when no line matches.
        return $"{buildFileName?.Replace('\'', ' ').Replace('"', ' ').Trim() ?? string.Empty}";
    }
}
