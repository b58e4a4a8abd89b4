/*
 * Stand-in for the maker's SAST correlation client library (Peldera.SastCorrelationInfra), which
 * can't be had here. Protocol with the SAST server (stand-in: stubs/SastServer), REST + JSON:
 *   POST {server}/api/{version}/auth/token   {"grantType","username","password"} -> {"accessToken","tokenType"} | 401
 *   GET  {server}/api/{version}/projects     (Bearer) -> [{"id","name"}]
 *   GET  {server}/api/{version}/projects/{id}/results/latest (Bearer)
 *        -> {"projectId","projectName","scanId","scanDate","results"} | 404 when there is none
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json.Linq;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SastCorrelationInfra.Interfaces;
using Peldera.SastCorrelationInfra.Model;

namespace Peldera.SastCorrelationInfra;

/// <summary>
/// Logs in, finds the project by id (else by name) and returns its latest results as JSON text
/// when they are not older than the threshold; empty otherwise. A refused sign-in throws.
/// </summary>
public sealed class SastServerProvider : ISastServerProvider
{
    private readonly IClientsProvider _clientsProvider;
    private readonly IExtendedLogger _logger;
    private readonly TimeSpan _oldResultsThreshold;
    private readonly Func<DateTime> _utcNow;

    public SastServerProvider(IClientsProvider clientsProvider, IExtendedLogger logger, TimeSpan oldResultsThreshold, Func<DateTime> utcNow = null)
    {
        _clientsProvider = clientsProvider;
        _logger = logger;
        _oldResultsThreshold = oldResultsThreshold;
        _utcNow = utcNow ?? (() => DateTime.UtcNow);
    }

    public async Task<string> GetLatestResultsAsync(SastServerSettings settings, ISastClientConfiguration configuration, CancellationToken cancellationToken)
    {
        using var client = _clientsProvider.GetHttpClient(settings.Proxy);
        var baseUrl = $"{settings.Server.TrimEnd('/')}/api/{configuration.SastProxyApiVersion}/";
        var sendTimeout = Minutes(configuration.EngineResultsSendTimeOut);
        var receiveTimeout = Minutes(configuration.EngineResultsReceiveTimeOut);

        var login = new JObject
        {
            ["grantType"] = settings.AuthenticationDetails.Type,
            ["username"] = settings.User,
            ["password"] = settings.AuthenticationDetails.Value
        };
        var token = await SendAsync(client, () => new HttpRequestMessage(HttpMethod.Post, baseUrl + "auth/token")
        {
            Content = new StringContent(login.ToString(), Encoding.UTF8, "application/json")
        }, configuration.Retries, TimeSpan.Zero, sendTimeout, cancellationToken).ConfigureAwait(false);
        if (token == null)
        {
            throw new HttpRequestException($"SAST login failed for user {settings.User}", null, HttpStatusCode.Unauthorized);
        }

        var accessToken = (string)JObject.Parse(token)["accessToken"];
        var projects = await SendAsync(client, () => Get(baseUrl + "projects", accessToken),
            configuration.Retries, TimeSpan.Zero, sendTimeout, cancellationToken).ConfigureAwait(false);
        if (projects == null)
        {
            return string.Empty;
        }

        var project = string.IsNullOrEmpty(settings.ProjectId)
            ? JArray.Parse(projects).FirstOrDefault(p => (string)p["name"] == settings.ProjectName)
            : JArray.Parse(projects).FirstOrDefault(p => (string)p["id"] == settings.ProjectId);
        if (project == null)
        {
            _logger.Warning($"SAST project not found (id '{settings.ProjectId}', name '{settings.ProjectName}')");
            return string.Empty;
        }

        var results = await SendAsync(client, () => Get($"{baseUrl}projects/{Uri.EscapeDataString((string)project["id"])}/results/latest", accessToken),
            configuration.GetStatusAndResultsRetries, TimeSpan.FromSeconds(configuration.StatusCheckIntervalInSeconds), receiveTimeout,
            cancellationToken).ConfigureAwait(false);
        if (results == null)
        {
            _logger.Warning($"No SAST results for project {project["id"]}");
            return string.Empty;
        }

        var scanDate = JObject.Parse(results)["scanDate"].Value<DateTime>().ToUniversalTime();
        if (_utcNow() - scanDate > _oldResultsThreshold)
        {
            _logger.Warning($"Latest SAST results of project {project["id"]} ({scanDate:u}) are older than {_oldResultsThreshold}");
            return string.Empty;
        }

        _logger.Info($"Got SAST results of project {project["id"]} from {scanDate:u}");
        return results;
    }

    internal static TimeSpan Minutes(int minutes) => minutes > 0 ? TimeSpan.FromMinutes(minutes) : Timeout.InfiniteTimeSpan;

    private static HttpRequestMessage Get(string url, string accessToken) =>
        new(HttpMethod.Get, url) { Headers = { Authorization = new AuthenticationHeaderValue("Bearer", accessToken) } };

    /// <summary>
    /// The body on success; null on an error answer. Server errors (5xx), network failures and
    /// timeouts are retried up to <paramref name="retries"/> times; the last failure is thrown.
    /// </summary>
    private async Task<string> SendAsync(HttpClient client, Func<HttpRequestMessage> createRequest, int retries,
        TimeSpan interval, TimeSpan timeout, CancellationToken cancellationToken)
    {
        for (var attempt = 0; ; attempt++)
        {
            using var requestTimeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            requestTimeout.CancelAfter(timeout);
            using var request = createRequest();
            try
            {
                using var response = await client.SendAsync(request, requestTimeout.Token).ConfigureAwait(false);
                var body = await response.Content.ReadAsStringAsync(requestTimeout.Token).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    return body;
                }

                if ((int)response.StatusCode < 500 || attempt >= retries)
                {
                    _logger.Warning($"SAST server answered {(int)response.StatusCode} to {request.Method} {request.RequestUri}");
                    return null;
                }
            }
            catch (Exception ex) when (ex is HttpRequestException or OperationCanceledException
                                       && attempt < retries && !cancellationToken.IsCancellationRequested)
            {
                _logger.Debug($"SAST request {request.Method} {request.RequestUri} failed, retrying", ex);
            }

            await Task.Delay(interval, cancellationToken).ConfigureAwait(false);
        }
    }
}
