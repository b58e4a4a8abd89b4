/*
 * Edits yarn configuration files in place before a scan. Cleaning reads each file line by line and
 * drops two kinds of lines: those whose yarnPath/yarn-path points to a file not on disk, and those
 * with a ${...} placeholder containing no hyphen. The file is rewritten only when something was
 * dropped. Proxy building writes proxy and https-proxy entries from the scan's proxy settings,
 * creating the file if needed and replacing earlier proxy lines. Both public methods handle the
 * given files one by one, with file I/O going through the injected file system and the scan's
 * cancellation token.
 */
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.ProxyBuilder;
using System.IO.Abstractions;
using System.Text.RegularExpressions;

namespace Peldera.SourceResolver.Yarn.Services;

/// <inheritdoc />
public sealed class YarnConfig : IYarnConfig
{
    readonly IProxyBuilder _proxyBuilder;
    readonly IFileSystem _fileSystem;
    readonly IExtendedLogger _logger;
    readonly IScanArguments _scanArguments;
    readonly CancellationToken _cancellationToken;
    /// <summary>
    /// Matches yarnPath or yarn-path, an optional colon, then an optional opening quote that must
    /// be repeated at the end. For example, `yarnPath: ".yarn/releases/yarn.cjs"` captures
    /// .yarn/releases/yarn.cjs, while an unquoted value captures the rest of the line.
    /// </summary>
    readonly Regex _yarnPathRegex = new("(yarnPath|yarn-path)\\s*:?\\s*(?<d1>['|\"]?)(?<path>.*)(\\k<d1>)",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);
    /// <summary>
    /// Captures everything between the first ${ and the last } on a line, e.g. NPM_TOKEN from
    /// `${NPM_TOKEN}`.
    /// </summary>
    readonly Regex _envVarRegex = new Regex(@"\${(?<envvar>.*)}", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <inheritdoc />
    public YarnConfig(
        IProxyBuilder proxyBuilder,
        IFileSystem fileSystem,
        IScanArgumentsProvider scanArgumentsProvider,
        IExtendedLogger logger,
        ICancellationTokenProvider cancellationTokenProvider)
    {
        _proxyBuilder = proxyBuilder;
        _fileSystem = fileSystem;
        _logger = logger;
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();
    }

    /// <inheritdoc />
    public async Task CleanYarnConfig(IEnumerable<string> configFiles)
    {
        await IterateConfigFiles(configFiles, CleanYarnConfig);
    }

    /// <inheritdoc />
    public async Task BuildProxies(IEnumerable<string> configFiles)
    {
        await IterateConfigFiles(configFiles, BuildProxies);
    }

    async Task CleanYarnConfig(string config)
    {
        if (!_fileSystem.File.Exists(config))
        {
            return;
        }

        var lines = await _fileSystem.File.ReadAllLinesAsync(config, _cancellationToken);
        List<string> toRemove = [];

        foreach (string line in lines)
        {
            // A line already removed by the yarnPath check is not also tested for placeholders.
            if (IsYarnPathMissing(line, config))
            {
                toRemove.Add(line);
            }
            else if (CheckEnvVarExistsAndIsNotFallback(line, config))
            {
                toRemove.Add(line);
            }
        }

        if (!toRemove.IsNullOrEmpty())
        {
            // Removal is by line content, so every line equal to a removed line is dropped too;
            // the rewrite joins lines with the platform newline and adds no trailing newline.
            await FileExtensions.WriteFileAsync(_fileSystem, config,
                string.Join(Environment.NewLine, lines.Where(line => !toRemove.Contains(line))), _cancellationToken);
        }
    }

    bool IsYarnPathMissing(string line, string config)
    {
        var match = _yarnPathRegex.Match(line);

        if (!match.Success)
        {
            return false;
        }

        _logger.Debug("Found YarnPath at file: " + config);

        var filePath = match.Groups["path"].Value;
        filePath = filePath.TrimEnd();

        if (!_fileSystem.Path.IsPathRooted(filePath))
        {
            // Relative paths are taken from the config file's folder, e.g. /repo/.yarnrc.yml with
            // .yarn/releases/yarn.cjs checks /repo/.yarn/releases/yarn.cjs.
            filePath = _fileSystem.Path.Combine(_fileSystem.Path.GetDirectoryName(config) ?? string.Empty, filePath);
        }

        if (_fileSystem.File.Exists(filePath))
        {
            return false;
        }

        _logger.Debug($"YarnPath: {filePath} does not exist and will be ignored");

        return true;
    }

    bool CheckEnvVarExistsAndIsNotFallback(string line, string config)
    {
        // The environment itself is not consulted; removal depends only on the text, so
        // `${NPM_TOKEN}` is removed while `${NPM_TOKEN:-x}` stays.
        var match = _envVarRegex.Match(line);

        if (!match.Success)
        {
            return false;
        }

        _logger.Debug("Found environment variable: " + config);

        var envVar = match.Groups["envvar"].Value;

        // Variables written with a default value ("-" or ":-") are kept on the assumption they resolve
        // without the environment.
        if (envVar.Contains('-'))
        {
            return false;
        }

        _logger.Debug($"Environment variable: {envVar} does not exist and will be ignored");

        return true;
    }

    async Task BuildProxies(string config)
    {
        string httpProxy = _proxyBuilder.GetHttpProxy(_scanArguments.Proxies, false);
        string httpsProxy = _proxyBuilder.GetHttpsProxy(_scanArguments.Proxies, false);

        // With no proxy configured the file is left untouched and is not created.
        if (string.IsNullOrEmpty(httpProxy) && string.IsNullOrEmpty(httpsProxy))
        {
            return;
        }

        List<string> proxiesToAdd = [];

        if (!string.IsNullOrEmpty(httpProxy))
        {
            // Values are written in double quotes, one entry per line: proxy for HTTP and
            // https-proxy for HTTPS.
            proxiesToAdd.Add($"proxy: \"{httpProxy}\"");
        }

        if (!string.IsNullOrEmpty(httpsProxy))
        {
            proxiesToAdd.Add($"https-proxy: \"{httpsProxy}\"");
        }

        if (!_fileSystem.File.Exists(config))
        {
            await FileExtensions.WriteFileAsync(_fileSystem, config, string.Join(Environment.NewLine, proxiesToAdd.ToArray()),
                _cancellationToken);
        }
        else
        {
            var fileContent = await FileExtensions.ReadFileAsync(_fileSystem, config, _logger,
                _cancellationToken);

            // Existing lines containing "proxy " or "proxy:" are dropped before the new entries are appended
            // so only one value of each key remains; empty lines are lost in the rewrite.
            var lines = fileContent.Split(["\r\n", "\n", Environment.NewLine], StringSplitOptions.RemoveEmptyEntries)
                .Where(line => !line.Contains("proxy ") && !line.Contains("proxy:"))
                .Concat(proxiesToAdd);

            await FileExtensions.WriteFileAsync(_fileSystem, config, string.Join(Environment.NewLine, lines.ToArray()), _cancellationToken);
        }
    }

    static async Task IterateConfigFiles(IEnumerable<string> configFiles, Func<string, Task> func)
    {
        // A null list is treated as empty; files are handled one at a time, and an exception from
        // one stops the rest.
        configFiles ??= [];

        foreach (string config in configFiles)
        {
            await func.Invoke(config);
        }
    }
}
