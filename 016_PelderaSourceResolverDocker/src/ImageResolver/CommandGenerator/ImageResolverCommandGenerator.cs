/*
 * Builds the command-line text for the image-resolver CLI. The executable location is worked out
 * once at construction from the scan arguments, the operating system and the file system. Both
 * build methods start with that path, a subcommand and its targets. They then append scan ids, the
 * output file, the cache folder and, when all its fields are set, the proxy settings. Paths, image
 * names and the executable path go through PathUtil.SanitizeFilePath before they are formatted in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Reflection;
using System.Text;
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;

namespace Peldera.SourceResolver.Docker.ImageResolver.CommandGenerator;

public sealed class ImageResolverCommandGenerator : IImageResolverCommandGenerator
{
    /// <summary>
    /// The {0}, {1} slots in these templates are filled by position through string.Format or
    /// AppendFormat, so the argument order in each call must match them.
    /// </summary>
    private const string CliExecutableName = "ImageResolverCli";
    private const string DockerFileResolutionBaseCommand = "{0} docker-files-scan --base-path={1} --docker-file-paths={2}";
    private const string ImageResolutionBaseCommand = "{0} images-scan --images={1}";
    private const string ProxyArgs = "--proxy-host={0} --proxy-port={1} --proxy-user={2} --proxy-password={3}";
    private const string ScanArgs = "--scan-id={0} --tenant-id={1}";
    private const string OutputFilePath = "--output-file-path={0}";
    private const string CacheDirectory = "--cache-dir={0}";

    private readonly IOperatingSystemProvider _operatingSystemProvider;
    private readonly IScanArguments _scanArguments;
    private readonly IFileSystem _fileSystem;

    public ImageResolverCommandGenerator(IOperatingSystemProvider operatingSystemProvider, IScanArgumentsProvider scanArgumentsProvider, IFileSystem fileSystem)
    {
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _operatingSystemProvider = operatingSystemProvider;
        _fileSystem = fileSystem;
        // Computed once here, so later changes to the current directory do not move the
        // executable.
        ExecutablePath = EvaluateExecutablePath();
    }

    /// <summary>
    /// Lookup order: the sandbox case returns the bare name. Otherwise the name gets .exe on
    /// Windows and is tried beside the running process, or the executing assembly if the process
    /// path has no directory. It is then tried in the current directory, and finally falls back to
    /// the bare file name. Example: on Windows with the file in neither folder, the result is
    /// ImageResolverCli.exe.
    /// </summary>
    private string EvaluateExecutablePath()
    {
        if (_scanArguments.UsingSandbox) return CliExecutableName;

        var fileName = CliExecutableName + (_operatingSystemProvider.IsWindows() ? ".exe" : "");
        
        var processFolder = _fileSystem.Path.GetDirectoryName(Environment.ProcessPath) ?? _fileSystem.Path.GetDirectoryName(_fileSystem.Path.GetFullPath(Assembly.GetExecutingAssembly().Location)) ?? string.Empty;
        var path = _fileSystem.Path.Combine(processFolder, fileName);
        if (_fileSystem.File.Exists(path))
            return path;
        
        var currentDirectory = Environment.CurrentDirectory;
        path = _fileSystem.Path.Combine(currentDirectory, fileName);
        return !_fileSystem.File.Exists(path) ? fileName : path;
    }

    public string BuildDockerFilesResolutionCommand(
        string baseDirectory,
        string scanId, 
        string tenantId,
        string outputFilePath,
        IEnumerable<string> relativeDockerFilePaths,
        IEnumerable<string>? relativeSettingsFilePaths = null,
        Proxy? proxy = null,
        string cacheFolderPath = null)
    {
        // Values are sanitized before formatting, and the Dockerfile paths are materialized with
        // ToList so the later Join enumerates the sanitized list.
        baseDirectory = PathUtil.SanitizeFilePath(_operatingSystemProvider, baseDirectory);
        relativeDockerFilePaths = relativeDockerFilePaths.Select(s => PathUtil.SanitizeFilePath(_operatingSystemProvider, s)).ToList();
        var sanitizedExecutablePath = PathUtil.SanitizeFilePath(_operatingSystemProvider, ExecutablePath);
        // Example, assuming sanitization leaves values unchanged: executable X, base /repo and
        // files a/Dockerfile and b/Dockerfile give "X docker-files-scan --base-path=/repo
        // --docker-file-paths=a/Dockerfile b/Dockerfile".
        var stringBuilder = new StringBuilder(string.Format(DockerFileResolutionBaseCommand, sanitizedExecutablePath, baseDirectory, string.Join(" ", relativeDockerFilePaths)));
        stringBuilder.Append(' ').AppendFormat(ScanArgs, scanId, tenantId);
        stringBuilder.Append(' ').AppendFormat(OutputFilePath, PathUtil.SanitizeFilePath(_operatingSystemProvider, outputFilePath));
        stringBuilder.Append(' ').AppendFormat(CacheDirectory, PathUtil.SanitizeFilePath(_operatingSystemProvider, cacheFolderPath));

        // The settings flag is written only when the list is non-null and still non-empty after
        // sanitization. The space-joined list then goes through the sanitizer once more as a
        // whole.
        if (relativeSettingsFilePaths is not null)
        {
            relativeSettingsFilePaths = relativeSettingsFilePaths.Select(s => PathUtil.SanitizeFilePath(_operatingSystemProvider, s)).ToList();
            if (relativeSettingsFilePaths.Any())
            {
                var settingsPaths = PathUtil.SanitizeFilePath(_operatingSystemProvider, string.Join(" ", relativeSettingsFilePaths));
                stringBuilder.Append($" --settings-file-paths={settingsPaths}");
            }
        }

        // Proxy arguments appear only when all four proxy fields are set, so a proxy with a host
        // but no user adds nothing.
        if (IsProxyValid(proxy))
        {
            var proxyCommandPart = string.Format(ProxyArgs, proxy.Host, proxy.Port, proxy.User, proxy.Password);
            stringBuilder.Append($" {proxyCommandPart}");
        }

        return stringBuilder.ToString();
    }

    public string BuildImagesResolutionCommand(
        IEnumerable<string> images,
        string scanId,
        string tenantId,
        string outputFilePath,
        string cacheFolderPath,
        Proxy? proxy = null)
    {
        images = images.Select(s => PathUtil.SanitizeFilePath(_operatingSystemProvider, s)).ToList();
        var sanitizedExecutablePath = PathUtil.SanitizeFilePath(_operatingSystemProvider, ExecutablePath);
        var stringBuilder = new StringBuilder(string.Format(ImageResolutionBaseCommand, sanitizedExecutablePath, string.Join(" ", images)));
        stringBuilder.Append(' ').AppendFormat(ScanArgs, scanId, tenantId);
        stringBuilder.Append(' ').AppendFormat(OutputFilePath, PathUtil.SanitizeFilePath(_operatingSystemProvider, outputFilePath));
        stringBuilder.Append(' ').AppendFormat(CacheDirectory, PathUtil.SanitizeFilePath(_operatingSystemProvider, cacheFolderPath));

        if (IsProxyValid(proxy))
        {
            var proxyCommandPart = string.Format(ProxyArgs, proxy.Host, proxy.Port, proxy.User, proxy.Password);
            stringBuilder.Append($" {proxyCommandPart}");
        }
        
        return stringBuilder.ToString();
    }

    public string GetLogsDirectory()
    {
        // Built relative to the application base directory, not the executable folder computed
        // above.
        return _fileSystem.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs", "image-resolver");
    }

    public string ExecutablePath { get; }

    public string ExecutableDirectory => _fileSystem.Path.GetDirectoryName(ExecutablePath);

    /// <summary>
    /// Shared gate for both builders, and it ensures proxy is non-null before its fields are read.
    /// </summary>
    private static bool IsProxyValid(Proxy? proxy)
    {
        return proxy is not null && proxy.Host is not null && proxy.Port is not null && proxy.User is not null && proxy.Password is not null;
    }
}
