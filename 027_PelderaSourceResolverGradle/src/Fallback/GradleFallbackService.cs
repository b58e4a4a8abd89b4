/*
 * Generates a fallback build for a Gradle project by reading the working directory's build.gradle
 * and passing its text, with the project directory and module list, to one of three templates
 * looked up by key at construction. The Gradle path first strips proxy settings from
 * gradle.properties and then picks the Android or common template from the build file's lines. The
 * Maven path skips both steps and always uses the Maven template. All file reads and writes share
 * one scan cancellation token captured when the service is built.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Autofac.Features.Indexed;
using System;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using Peldera.SourceResolver.Gradle.Fallback.Templates;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Gradle.Models;

namespace Peldera.SourceResolver.Gradle.Fallback;

public sealed class GradleFallbackService : IGradleFallbackService
{
    private readonly IFileSystem _fileSystem;

    private readonly IFallbackTemplate _commonTemplate;

    private readonly IFallbackTemplate _androidTemplate;

    private readonly IFallbackTemplate _mavenTemplate;

    /// <summary>
    /// Captured once in the constructor, so every later read and write by this instance observes
    /// the same scan-wide cancellation.
    /// </summary>
    private readonly CancellationToken _cancellationToken;

    public GradleFallbackService(
        IIndex<string, IFallbackTemplate> fallbackTemplates, IFileSystem fileSystem,
        ICancellationTokenProvider cancellationTokenProvider)
    {
        _fileSystem = fileSystem;
        // Templates are looked up by fixed key names, which must match the keys the templates are
        // registered under in the container.
        _commonTemplate = fallbackTemplates["CommonTemplate"];
        _androidTemplate = fallbackTemplates["AndroidTemplate"];
        _mavenTemplate = fallbackTemplates["MavenTemplate"];
        _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();
    }

    public async Task GenerateFallbackProject(string projectDirectory, string workingDirectory,
        IEnumerable<GradleModule> modules)
    {
        // The lines are kept for the Android check and also joined with '\n' into one string for
        // the template, whatever line endings the file had.
        string[] fileLines = await GetFileContent(workingDirectory);
        string fileContent = string.Join('\n', fileLines);
        string gradlePropertiesPath = _fileSystem.Path.Combine(workingDirectory, "gradle.properties");
        // This runs before the template is applied, so the template sees a gradle.properties that
        // has no proxy lines.
        await RemoveProxyFromPropertiesFile(gradlePropertiesPath);

        // A single line containing lowercase "android" anywhere, even inside a comment, is enough
        // to select the Android template.
        if (IsAndroidProject(fileLines))
        {
            await _androidTemplate.ApplyTemplate(projectDirectory, workingDirectory, fileContent, modules);
        }
        else
        {
            await _commonTemplate.ApplyTemplate(projectDirectory, workingDirectory, fileContent, modules);
        }
    }

    public async Task GenerateFallbackMaven(string projectDirectory, string workingDirectory,
        IEnumerable<GradleModule> modules)
    {
        string[] fileLines = await GetFileContent(workingDirectory);
        string fileContent = string.Join('\n', fileLines);
        await _mavenTemplate.ApplyTemplate(projectDirectory, workingDirectory, fileContent, modules);
    }

    /// <summary>
    /// Reads build.gradle directly under workingDirectory; both generators and the public Android
    /// check need the file to be there.
    /// </summary>
    private async Task<string[]> GetFileContent(string workingDirectory)
    {
        string buildGradlePath = _fileSystem.Path.Combine(workingDirectory, "build.gradle");
        return await _fileSystem.File.ReadAllLinesAsync(buildGradlePath, _cancellationToken);
    }

    private async Task RemoveProxyFromPropertiesFile(string propertiesFile)
    {
        if (_fileSystem.File.Exists(propertiesFile))
        {
            IEnumerable<string> fileLines = await _fileSystem.File.ReadAllLinesAsync(propertiesFile, _cancellationToken);
            // Drops every line whose lowercase form contains "proxy", whether in the key or the
            // value. The filter is lazy, but it wraps an array that has already been read in full,
            // so writing back to the same path is consistent.
            fileLines = fileLines.Where(x => !x.ToLower().Contains("proxy"));
            await _fileSystem.File.WriteAllLinesAsync(propertiesFile, fileLines, _cancellationToken);
        }
    }

    /// <summary>
    /// Reads build.gradle again on each call instead of reusing content from a generator call.
    /// </summary>
    public async Task<bool> IsAndroidProject(string workingDirectory)
    {
        IEnumerable<string> fileContent = await GetFileContent(workingDirectory);
        return IsAndroidProject(fileContent);
    }

    /// <summary>
    /// Case-sensitive substring match, so a line that only contains "Android" does not count.
    /// </summary>
    private static bool IsAndroidProject(IEnumerable<string> fileContent) =>
        fileContent.Any(lineContent => lineContent.Contains("android"));
}
