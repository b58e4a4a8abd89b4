/*
 * Reads and writes per-project settings under the configured server URL followed by "/settings".
 * Reads go through the authorized microservice client state. Writes send a PUT to projects/{id}
 * with a plain RestClient that carries the authorization header.
 */
using System.Threading.Tasks;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.MicroserviceCommunication.ApiClient;
using RestSharp;
using ScaAppClient.ServiceClients.Settings.DTO;
using System;

namespace ScaAppClient.ServiceClients.Settings;

public class SettingsServiceClient : ISettingsServiceClient
{
    private readonly IRestClientService _restClientService;
    private readonly IExtendedLogger _logger;
    private readonly string _baseUrl;

    public SettingsServiceClient(IScaAppClientConfiguration clientConfiguration, IRestClientService restClientService, IExtendedLogger logger)
    {
        _restClientService = restClientService;
        _logger = logger;
        // The base URL is fixed when the client is constructed, so a later change to ServerUrl
        // does not reach this client.
        _baseUrl = $"{clientConfiguration.ServerUrl}/settings";
    }

    public async Task<ProjectSettingsDto> GetProjectSettings(Guid projectId)
    {
        var restClientState = await _restClientService.CreateRestClient();

        var resource = $"projects/{projectId}";
        var result = await restClientState
            .WithoutErrorLogs()
            .Get<ProjectSettingsDto>(_baseUrl, resource);
            
        // A null response is replaced with an empty DTO whose two fields are null, so callers
        // never get null from this method.
        if (result == null) return new ProjectSettingsDto();
        
        _logger.Debug($"Current project settings: {nameof(result.EnableExploitablePath)}->{result.EnableExploitablePath}, {nameof(result.PythonVersion)}->{result.PythonVersion}");
            
        return result;
    }

    public async Task UpsertProjectSettings(Guid projectId, ProjectSettingsDto projectSettingsDto)
    {
        var restClient = await _restClientService.CreateHttpClient(_baseUrl);

        // The request uses a full absolute URI built from the same base and the project id, for
        // example {ServerUrl}/settings/projects/{id}.
        var request = new RestRequest(new Uri($"{_baseUrl}/projects/{projectId}"), Method.PUT);
        request.AddJsonBody(projectSettingsDto);
        
        _logger.Debug($"Updating project settings to: {nameof(projectSettingsDto.EnableExploitablePath)}->{projectSettingsDto.EnableExploitablePath}, {nameof(projectSettingsDto.PythonVersion)}->{projectSettingsDto.PythonVersion}");

        var result = await restClient.ExecuteAsync(request);
        // A failed update is only logged as a warning and is not thrown, so the caller's task
        // completes normally even when the server rejects the change.
        if (!result.IsSuccessful)
        {
            _logger.Warning($"Could not update settings for project: {result.StatusDescription}");
        }
    }
}
