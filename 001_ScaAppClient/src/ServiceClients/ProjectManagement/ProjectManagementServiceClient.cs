using System;
using System.Net;
using System.Threading.Tasks;
using Peldera.MicroserviceCommunication.ApiClient;
using Peldera.MicroserviceCommunication.ApiClient.MicroserviceRestClientStateProviderExtensions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging;
using ScaAppClient.ServiceClients.ProjectManagement.DTO;

namespace ScaAppClient.ServiceClients.ProjectManagement;

/// <summary>
/// Looks up projects by name in the risk management service.
/// </summary>
public sealed class ProjectManagementServiceClient : IProjectManagementServiceClient
{
    private readonly IRestClientService _restClientService;
    private readonly IExtendedLogger _logger;
    private readonly string _baseUrl;

    public ProjectManagementServiceClient(
        IScaAppClientConfiguration clientConfiguration,
        IRestClientService restClientService,
        IExtendedLogger logger)
    {
        _restClientService = restClientService;
        _logger = logger;
        _baseUrl = $"{clientConfiguration.ServerUrl}/risk-management/projects";
    }

    /// <summary>
    /// Returns null when the project does not exist, so callers must check for null rather than
    /// catch an error.
    /// </summary>
    public async Task<ProjectDto> GetProjectIdAsync(string projectName)
    {
        var restClient = await _restClientService.CreateRestClient();

        restClient.AddRestRequestAdapter(request => request.AddQueryParameter("name", projectName));

        // NotFound is allowed as a normal status so a missing project yields no body instead of an
        // exception.
        var project = await restClient
            .WithoutErrorLogs()
            .WithoutSuccessLogs()
            .AllowStatusCodes(HttpStatusCode.NotFound)
            .Get<ProjectDto>(_baseUrl);

        // A response without an Id (Guid.Empty) is treated as not found as well.
        return project is null || project.Id == Guid.Empty ? null : project;
    }
}
