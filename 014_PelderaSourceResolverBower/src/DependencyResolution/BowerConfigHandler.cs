/*
 * Temporarily rewrites the project's .bowerrc so bower can run during a scan, then puts it back.
 * PrepareDependencyResolution captures the original file content into instance state, and
 * RestoreOriginalState depends on that capture. The two must therefore be called as a pair on the
 * same instance, Prepare first. In partial-results mode the config is sanitized: user environment
 * variables are stripped, a failing registry is replaced with the default one, and proxies are
 * added. Without that mode, only proxies are written. Every rewrite goes through WriteBowerRcFile,
 * which serializes a BowerRegistryJsonDto over the file.
 */
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Bower.CommandExecution;
using Peldera.SourceResolver.Bower.Models;
using Peldera.SourceResolver.Infrastructure.Extensions;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.ProxyBuilder;
using Peldera.SourceResolver.PackageManagersDomain.Services;
using Newtonsoft.Json;
using System.IO.Abstractions;
using System.Threading;

namespace Peldera.SourceResolver.Bower.DependencyResolution;

public class BowerConfigHandler : IBowerConfigHandler
{
    private readonly IBowerCommandExecutor _bowerCommandExecutor;
    private readonly IFileSystem _fileSystem;
    private readonly IJsonFileParser _jsonFileParser;
    private readonly IExtendedLogger _logger;
    private readonly IRestClient _restClient;
    private readonly IScanArguments _scanArguments;
    private readonly CancellationToken _scanCancellationToken;

    private const string RegistryUrl = "http://registry.bower.io";
    /// <summary>
    /// Stays empty when no config file existed at Prepare time. That empty state makes restore
    /// delete the file rather than rewrite it.
    /// </summary>
    private string _originalFileContent;
    private readonly bool _hasProxies;
    private readonly string _httpProxy;
    private readonly string _httpsProxy;

    public BowerConfigHandler(
        ICancellationTokenProvider cancellationTokenProvider,
        IScanArgumentsProvider scanArgumentsProvider,
        IBowerCommandExecutor bowerCommandExecutor,
        IProxyBuilder proxyBuilder,
        IJsonFileParser jsonFileParser,
        IFileSystem fileSystem,
        IRestClient restClient,
        IExtendedLogger logger)
    {
        _scanCancellationToken = cancellationTokenProvider.GetScanCancellationToken();
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _bowerCommandExecutor = bowerCommandExecutor;
        _jsonFileParser = jsonFileParser;
        _fileSystem = fileSystem;
        _restClient = restClient;
        _logger = logger;
        
        // Proxies are resolved once per instance. _hasProxies is true when either the HTTP or the
        // HTTPS proxy is non-empty.
        _httpProxy = proxyBuilder.GetHttpProxy(_scanArguments.Proxies, false);
        _httpsProxy = proxyBuilder.GetHttpsProxy(_scanArguments.Proxies, false);
        _hasProxies = !string.IsNullOrEmpty(_httpProxy) || !string.IsNullOrEmpty(_httpsProxy);
    }

    public async Task PrepareDependencyResolution(string workingDirectory, string configFilePath)
    {
        _originalFileContent = string.Empty;

        if (_fileSystem.File.Exists(configFilePath))
        {
            _originalFileContent = await _fileSystem.File.ReadAllTextAsync(configFilePath, _scanCancellationToken);
        }
        else
        {
            // A missing config path is redirected to .bowerrc in the working directory, so any
            // file written below lands there.
            configFilePath = _fileSystem.Path.Combine(workingDirectory, Constants.ConfigurationFileName);
        }

        // Partial-results mode takes precedence, and proxies are then handled inside
        // UpdateConfigFileCloud. Without that mode, the file is touched only when a proxy is
        // configured.
        if (_scanArguments.ShouldResolvePartialResults)
        {
            await UpdateConfigFileCloud(configFilePath);
        }
        else if (_hasProxies)
        {
            await UpdateConfigFileScaResolver(configFilePath);
        }
    }

    public async Task RestoreOriginalState(string workingDirectory, string configFilePath)
    {
        // No captured content, whether from a missing or an empty original file, leads to deleting
        // .bowerrc in the working directory instead of restoring text.
        if (_originalFileContent.IsNullOrEmpty())
        {
            configFilePath = _fileSystem.Path.Combine(workingDirectory, Constants.ConfigurationFileName);
            
            _fileSystem.DeleteFile(configFilePath, _logger);
            return;
        }

        // The original text is written back only in the modes in which Prepare could have changed
        // the file.
        if (_scanArguments.ShouldResolvePartialResults || _hasProxies)
        {
            await _fileSystem.RestoreContentAsync(configFilePath, _originalFileContent, _logger, _scanCancellationToken);
        }
    }

    private async Task UpdateConfigFileScaResolver(string configFilePath)
    {
        if (_originalFileContent.IsNullOrEmpty())
        {
            await WriteBowerRcFile(configFilePath);
            return;
        }

        await AppendProxyToBowerRc(configFilePath);
    }

    private async Task UpdateConfigFileCloud(string configFilePath)
    {
        if (_originalFileContent.IsNullOrEmpty())
        {
            if(_hasProxies)
            {
                await WriteBowerRcFile(configFilePath);
            }
            return;
        }

        // Env variables are removed from the original content and the result is written to disk
        // before the registry is read, so the check below sees the sanitized file.
        if (BowerRcHasUserEnvVariables())
        {
            await ChangeUserEnvVariablesInBowerRcFile(configFilePath);
        }

        // Parsed from the file on disk, which may already be the sanitized rewrite.
        var registryContent = _jsonFileParser.Parse<BowerRegistryJsonDto>(configFilePath);

        // ChangeRegistry also writes the proxies, so AppendProxyToBowerRc is needed only in the
        // else branch.
        if (await RegistryFails(registryContent))
        {
            _logger.Info("The defined registry in bower configuration file is not reachable and will be changed.");
            await ChangeRegistry(configFilePath, registryContent);
        }
        else if (_hasProxies)
        {
            await AppendProxyToBowerRc(configFilePath);
        }
    }

    private bool BowerRcHasUserEnvVariables()
    {
        var registry = _jsonFileParser.ParseString<BowerRegistryJsonDto>(_originalFileContent);

        // A null parse result is treated as having env variables. The rewrite then starts from an
        // empty DTO carrying only the proxies.
        return registry == null || registry.HasUserDefineEnvVariables();
    }

    /// <summary>
    /// A registry fails when its URL is reported unreachable or when any listed resolver is
    /// missing. A missing resolver list counts as success.
    /// </summary>
    private async Task<bool> RegistryFails(BowerRegistryJsonDto registry)
    {
        if (await _restClient.UrlIsUnreachableAllow302Message(registry.Registry))
        {
            return true;
        }

        if (registry.Resolvers == null)
        {
            return false;
        }

        return !await ResolversAreInstalled(registry.Resolvers);
    }

    private async Task<bool> ResolversAreInstalled(
        IEnumerable<string> resolvers)
    {
        // Resolvers are checked one at a time, and the loop stops at the first nonzero npm exit
        // code.
        foreach (var resolver in resolvers)
        {
            if ((await _bowerCommandExecutor.IsResolverInstalled(resolver)).ExitCode != 0) return false;
        }

        return true;
    }

    /// <summary>
    /// Points the config at the public bower registry and drops all resolvers. A null DTO is
    /// written out with the proxies only.
    /// </summary>
    private async Task ChangeRegistry(string bowerRcFile, BowerRegistryJsonDto? registry)
    {
        if (registry != null)
        {
            registry.Registry = RegistryUrl;
            registry.Resolvers = null;
        }

        await WriteBowerRcFile(bowerRcFile, registry);
    }

    private async Task ChangeUserEnvVariablesInBowerRcFile(string bowerRcPath)
    {
        var registry = _jsonFileParser.ParseString<BowerRegistryJsonDto>(_originalFileContent);

        registry?.RemoveAllEnvVariables();

        _logger.Info("User environment variables removed from bower configuration file.");

        await WriteBowerRcFile(bowerRcPath, registry);
    }

    private async Task AppendProxyToBowerRc(string bowerRcFile)
    {
        // Re-reads the current file rather than the captured original, so earlier rewrites made
        // during this Prepare call are kept.
        var fileContent = await _fileSystem.ReadFileAsync(bowerRcFile, _logger, _scanCancellationToken);
        var registryJson = JsonConvert.DeserializeObject<BowerRegistryJsonDto>(fileContent);

        await WriteBowerRcFile(bowerRcFile, registryJson);
    }

    private async Task WriteBowerRcFile(string bowerRcFile, BowerRegistryJsonDto? registryJson = null)
    {
        // Other fields of the passed DTO are kept. Proxy fields are only ever set, never cleared,
        // so an existing proxy stays when no new one is configured.
        registryJson ??= new BowerRegistryJsonDto();

        if (!string.IsNullOrEmpty(_httpProxy))
        {
            _logger.Info("Proxy added to bower configuration file.");
            registryJson.Proxy = _httpProxy;
        }

        if (!string.IsNullOrEmpty(_httpsProxy))
        {
            _logger.Info("Proxy added to bower configuration file.");
            registryJson.HttpsProxy = _httpsProxy;
        }

        // Overwrites the whole file with the serialized DTO.
        await _fileSystem.File.WriteAllTextAsync(bowerRcFile, JsonConvert.SerializeObject(registryJson), _scanCancellationToken);
    }
}
