/*
 * Loads the settings of one NuGet config file, probes each package source URL and disables any
 * whose probe times out, changing it through NuGet's PackageSourceProvider.
 * CleanNugetConfigSources splits the path into a directory and a file name. It also catches every
 * exception as a warning, so a failed check never stops the caller. DisableUnreachableSources
 * removes the NuGetScratch temp folder afterwards even when loading or probing throws.
 * ValidateHttpResponse is the predicate passed to the rest client.
 */
using System.IO.Abstractions;
using Peldera.SourceResolver.Infrastructure.Extensions;
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using Peldera.Logging.Abstractions.Interfaces;
using NuGet.Configuration;
using RestSharp;
using IRestClient = Peldera.SourceResolver.Infrastructure.HttpRequests.IRestClient;

namespace Peldera.SourceResolver.Nuget.NugetSourceManagement;

public sealed class SourceCleaner : ISourceCleaner
{
    private readonly IRestClient _restClient;
    private readonly IExtendedLogger _logger;
    private readonly IFileSystem _fileSystem;
    private readonly ISettingsWrapper _settingsWrapper;

    public SourceCleaner(IRestClient restClient, ISettingsWrapper settingsWrapper, IExtendedLogger logger,
        IFileSystem fileSystem)
    {
        _settingsWrapper = settingsWrapper;
        _restClient = restClient;
        _logger = logger;
        _fileSystem = fileSystem;
    }

    public async Task CleanNugetConfigSources(string nugetConfigPath)
    {
        // A null or empty path returns at once, with no logging and no file system access.
        if (string.IsNullOrEmpty(nugetConfigPath))
        {
            return;
        }

        _logger.Info("Checking the nuget sources");
        
        try
        {
            // For "/repo/nuget.config" this gives "/repo" and "nuget.config"; a null directory, as
            // for a root path, becomes an empty string.
            var rootDirectory = _fileSystem.Path.GetDirectoryName(nugetConfigPath) ?? string.Empty;
            var configFileName = _fileSystem.Path.GetFileName(nugetConfigPath);
            await DisableUnreachableSources(rootDirectory, configFileName);
        }
        catch (Exception ex)
        {
            //Continue working in case of exception
            _logger.Warning("Unexpected error validating nuget config sources.", ex);
        }
    }

    private async Task DisableUnreachableSources(string rootDirectory, string configFileName)
    {
        try
        {
            var settings = _settingsWrapper.LoadSpecificSettings(rootDirectory, configFileName);
            var sourceProvider = new PackageSourceProvider(settings);
            var activeSources = sourceProvider.LoadPackageSources();
            // Sources are probed one after another, so the total wait grows with the number of
            // sources.
            foreach (var source in activeSources)
            {
                if (await _restClient.IsUrlUnreachableWithTimeout(ValidateHttpResponse, _logger,
                        source.SourceUri.ToString()))
                {
                    sourceProvider.DisablePackageSource(source.Name);
                    _logger.Info($"The source {source.Name} has been disabled.");
                }
            }
        }
        finally
        {
            //https://github.com/NuGet/Home/issues/4979 - Nuget bug
            var temporaryFolder =
                _fileSystem.Path.Combine(_fileSystem.Path.GetTempPath(), "NuGetScratch");
            // Directory.Delete throws when the folder is missing, hence the check; the recursive
            // flag also removes its contents. An exception here reaches the catch in
            // CleanNugetConfigSources.
            if (_fileSystem.Directory.Exists(temporaryFolder))
            {
                _fileSystem.Directory.Delete(temporaryFolder, true);
            }
        }
    }

    private bool ValidateHttpResponse(IRestResponse response, string url)
    {
        // Only a failed response whose status is TimedOut counts as unreachable. Any other
        // failure, such as a connection error or an HTTP 404, returns false and leaves the source
        // enabled.
        if (response is { IsSuccessful: false, ResponseStatus: ResponseStatus.TimedOut })
        {
            _logger.Info($"The following url: {url} is unreachable.", response);
            return true;
        }

        return false;
    }
}
