/*
 * Looks up the download URL for one version of a binary package. It fetches a JSON object that
 * maps version strings to URLs through the netrc request service. It then picks the entry for the
 * requested version or, when no version is given, for the highest one. Every failure path ends in
 * an empty string rather than a thrown exception.
 */
using System.Text.Json;
using Peldera.Logging.Abstractions.Interfaces;
using RestSharp;
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using Peldera.SourceResolver.Carthage.DTO;
using Peldera.SourceResolver.Infrastructure.NetRc;
using IRestClient = Peldera.SourceResolver.Infrastructure.HttpRequests.IRestClient;

namespace Peldera.SourceResolver.Carthage.PackageDownloader.PackageServices;

public sealed class CarthageBinaryPackageService:ICarthageBinaryPackageService
{
    private readonly IRestClient _httpClient;
    private readonly INetRcService _netRcService;
    private readonly IExtendedLogger _logger;
    
    public CarthageBinaryPackageService(IRestClient httpClient, INetRcService netRcService, IExtendedLogger logger)
    {
        _httpClient = httpClient;
        _netRcService = netRcService;
        _logger = logger;
    }
    
    public async Task<string> GetUrlForVersion(string binaryPackageListUrl, string version)
    {
        // The list URL arrives with its Cartfile quotes, which must be removed before it can be
        // parsed as a Uri.
        var url = binaryPackageListUrl.Trim('"');
        var request = new RestRequest(new Uri(url));
        var response = await _netRcService.RequestCall(_httpClient, request);

        // A failed request is logged with its status code and gives an empty URL, which callers
        // treat as "not found".
        if (!response.IsSuccessful)
        {
            _logger.Warning($"Fail to get url for version. Request to url: {url} failed with status code: {response.StatusCode}",
                response.ErrorException);
            return string.Empty;
        }

        if (string.IsNullOrEmpty(response.Content))
            return string.Empty;

        try
        {
            var versions = JsonSerializer.Deserialize<Dictionary<string,string>>(response.Content);
            
            var decomposedVersion = version.Trim('"');
            if (string.IsNullOrEmpty(decomposedVersion))
            {
                // With no version requested, every key is parsed as a CarthageVersion and the
                // largest one is used.
                decomposedVersion = versions?
                    .Keys
                    .Select(CarthageVersion.Parse)
                    .Max().ToString();
            }
            
            // The version is parsed and printed back, so the lookup key is the CarthageVersion
            // text form and not the raw requested text.
            var binaryVersion = CarthageVersion.Parse(decomposedVersion);
            return versions is not null && versions.ContainsKey(binaryVersion.ToString()) ? 
                versions[binaryVersion.ToString()] : 
                string.Empty;
        }
        catch (Exception e)
        {
            _logger.Warning($"Could not get version for: { binaryPackageListUrl} with version: {version}", e);
            return string.Empty;
        }
    }
}
