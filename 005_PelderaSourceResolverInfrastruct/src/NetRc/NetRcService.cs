/*
 * Sends HTTP requests through the given rest client and adds Basic authentication from netrc
 * credentials when any are found. The netrc file is looked up in this order: the scan argument
 * path, then .netrc and _netrc in the project folder, then the OS-specific file name in the user
 * folder. It is parsed once per service instance. Authenticated requests run under a Polly policy
 * that retries on 401 responses or exceptions. Each retry moves from the host-matched credential
 * to the default entry, and then to no Authorization header. The step counter _authAttempts is
 * shared by ConfigureAuthenticationHeader and the retry callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;
using Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.UserContextConfiguration;
using Polly;
using RestSharp;
using IFileSystem = System.IO.Abstractions.IFileSystem;
using IRestClient = Peldera.SourceResolver.Infrastructure.HttpRequests.IRestClient;

namespace Peldera.SourceResolver.Infrastructure.NetRc;

public sealed class NetRcService : INetRcService
{
    private const string UnixCredentialsName = ".netrc";
    private const string WindowsCredentialsName = "_netrc";
    private readonly IExtendedLogger _logger;


    private readonly INetRcParser _netRcParser;
    private readonly IOperatingSystemProvider _operatingSystemProvider;
    private readonly IProjectContext _projectContext;
    private readonly IScanArguments _scanArguments;
    private readonly IUserContext _userContext;
    private readonly IFileSystem _fileSystem;
    /// <summary>
    /// Counts header configurations for the current request; it is reset at the start of each
    /// authenticated call.
    /// </summary>
    private int _authAttempts;
    /// <summary>
    /// Stays null until the first RequestCall. After that it is cached, even when empty, so the
    /// file is located and parsed only once.
    /// </summary>
    private IEnumerable<NetRcCredential> _credentials;

    public NetRcService(INetRcParser netRcParser, IUserContextProvider userContextProvider,
        IProjectContextProvider projectContextProvider, IScanArgumentsProvider scanArgumentsProvider,
        IFileSystem fileSystem, IOperatingSystemProvider operatingSystemProvider, IExtendedLogger logger)
    {
        _netRcParser = netRcParser;
        _userContext = userContextProvider.GetUserContext();
        _projectContext = projectContextProvider.GetProjectContext();
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _fileSystem = fileSystem;
        _operatingSystemProvider = operatingSystemProvider;
        _logger = logger;
    }

    public async Task<IRestResponse> RequestCall(IRestClient httpClient, RestRequest request)
    {
        _credentials = await GetCredentials();
        IRestResponse response;
        if (_credentials.Any())
        {
            _logger.Debug("Found netrc credentials.");
            
            // The reset makes the first ConfigureAuthenticationHeader call start at case 1.
            _authAttempts = 0;
            ConfigureAuthenticationHeader(httpClient, request);
            response = await CreatePolicyForAuthenticatedRequests(httpClient, request)
                .ExecuteAsync(async () => await httpClient.ExecuteAsync(request));
            return response;
        }

        // With no credentials the request is sent once, with no retry policy.
        response = await httpClient.ExecuteAsync(request);
        return response;
    }

    private async Task<IEnumerable<NetRcCredential>> GetCredentials()
    {
        if (_credentials is not null)
        {
            return _credentials;
        }

        var netRcLocation = GetNetRcLocation();
        if (string.IsNullOrEmpty(netRcLocation))
        {
            // An empty list, rather than null, is returned so the caller can safely call Any on
            // the result.
            return new List<NetRcCredential>();
        }

        return await _netRcParser.Parse(netRcLocation);
    }

    private AsyncPolicy<IRestResponse> CreatePolicyForAuthenticatedRequests(IRestClient httpClient,
        RestRequest request)
    {
        // Retries equal the number of credential sources that apply. With a host match and a
        // default there are 2 retries, so the request is sent with local credentials, then default
        // credentials, then without a header. With only a default, it tries the default and then
        // no header. With neither, it sends once without a header.
        var attempts = 0;
        var uri = httpClient.BuildUri(request);
        if (GetLocalCredentials(uri) is not null)
        {
            attempts++;
        }

        if (GetDefaultCredentials() is not null)
        {
            attempts++;
        }

        // Waits one second before each retry. When the retries run out, Polly returns the last
        // response or rethrows the last exception.
        return Policy.HandleResult<IRestResponse>(r => r.StatusCode == HttpStatusCode.Unauthorized).Or<Exception>()
            .WaitAndRetryAsync(attempts, _ => TimeSpan.FromSeconds(1), (_, _) =>
            {
                _logger.Debug($"Unauthorized - Retrying {_authAttempts} attempt");
                // Advances to the next credential source before the next attempt is sent.
                ConfigureAuthenticationHeader(httpClient, request);
            });
    }

    private void ConfigureAuthenticationHeader(IRestClient httpClient, RestRequest request)
    {
        // The counter increases first. A missing source recurses into the next case, so each call
        // ends with either a header being set or the header being removed.
        _authAttempts++;
        switch (_authAttempts)
        {
            case 1:
                var uri = httpClient.BuildUri(request);
                var localCredentials = GetLocalCredentials(uri);
                if (localCredentials is null)
                {
                    ConfigureAuthenticationHeader(httpClient, request);
                    break;
                }

                httpClient.AddBasicAuthentication(request, localCredentials.Login, localCredentials.Password);
                break;
            case 2:
                var defaultCredentials = GetDefaultCredentials();
                if (defaultCredentials is null)
                {
                    ConfigureAuthenticationHeader(httpClient, request);
                    break;
                }

                httpClient.AddBasicAuthentication(request, defaultCredentials.Login, defaultCredentials.Password);
                break;
            default:
                // From the third step on, the Authorization header is removed, so the last attempt
                // goes out without credentials.
                httpClient.RemoveHeader(request, "Authorization");
                break;
        }
    }

    private NetRcCredential GetLocalCredentials(Uri uri)
    {
        // Matches either the host or the host:port authority, ignoring case: for a URI on port
        // 8443, a machine of "h" or "h:8443" both match. Default entries have an empty Machine and
        // do not match a non-empty host.
        return _credentials.FirstOrDefault(a =>
            a.Machine.Equals(uri.Host, StringComparison.OrdinalIgnoreCase) ||
            a.Machine.Equals(uri.Authority, StringComparison.OrdinalIgnoreCase));
    }

    private NetRcCredential GetDefaultCredentials()
    {
        // NetRcParser leaves at most one default entry, so this returns that entry or null.
        return _credentials.FirstOrDefault(a => a.IsDefault);
    }

    private string GetNetRcLocation()
    {
        // The path from the scan arguments is used whenever that file exists.
        if (_fileSystem.File.Exists(_scanArguments.NetRcPath))
        {
            return _scanArguments.NetRcPath;
        }

        // In the project folder both file names are checked, whatever the OS.
        var possibleLocation = _fileSystem.Path.Combine(_projectContext.ProjectPath, UnixCredentialsName);
        if (_fileSystem.File.Exists(possibleLocation))
        {
            return possibleLocation;
        }

        possibleLocation = _fileSystem.Path.Combine(_projectContext.ProjectPath, WindowsCredentialsName);
        if (_fileSystem.File.Exists(possibleLocation))
        {
            return possibleLocation;
        }

        var userContextFolder = _userContext.GetUserFilePath();
        // In the user folder only the name for the current OS is checked.
        possibleLocation = _fileSystem.Path.Combine(userContextFolder, GetNetRcFileName());
        if (_fileSystem.File.Exists(possibleLocation))
        {
            return possibleLocation;
        }

        // An empty string means no file was found, and GetCredentials then returns an empty list.
        return string.Empty;
    }

    private string GetNetRcFileName()
    {
        return _operatingSystemProvider.IsWindows() ? WindowsCredentialsName : UnixCredentialsName;
    }
}
