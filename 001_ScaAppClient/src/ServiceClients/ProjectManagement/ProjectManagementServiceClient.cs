/*
 * Looks up, creates and updates projects at the risk-management projects endpoint under the
 * configured server URL, asking IRestClientService for a REST client on each call. Lookup is by
 * name and turns not-found into null. Create posts the name, teams and parsed tags and returns the
 * new id, while update puts teams and tags for a project id. Create and update wrap any failure of
 * the request in their own exception types.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Peldera.MicroserviceCommunication.ApiClient;
using Peldera.MicroserviceCommunication.ApiClient.MicroserviceRestClientStateProviderExtensions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging;
using Peldera.Infra;
using RestSharp;
using ScaAppClient.Exceptions;
using ScaAppClient.ServiceClients.ProjectManagement.DTO;

namespace ScaAppClient.ServiceClients.ProjectManagement;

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

    public async Task<ProjectDto> GetProjectIdAsync(string projectName)
    {
        var restClient = await _restClientService.CreateRestClient();

        // The name goes as a query parameter. A 404 is allowed rather than thrown, and both
        // success and error logs are suppressed.
        restClient.AddRestRequestAdapter(request => request.AddQueryParameter("name", projectName));

        var project = await restClient
            .WithoutErrorLogs()
            .WithoutSuccessLogs()
            .AllowStatusCodes(HttpStatusCode.NotFound)
            .Get<ProjectDto>(_baseUrl);

        // A null body or an empty Guid both mean there is no such project, so callers get null
        // instead of a blank ProjectDto.
        return project is null || project.Id == Guid.Empty ? null : project;
    }

    /// <summary>
    /// Creates the project with its teams and tags (each "key[:value]") and returns the id the
    /// service gave it.
    /// </summary>
    public async Task<Guid> CreateProjectAsync(
        string projectName,
        IReadOnlyCollection<string> assignedTeams,
        IEnumerable<string> projectTags)
    {
        var projectDto = new CreateProjectDto
        {
            Name = projectName,
            AssignedTeams = assignedTeams,
            Tags = projectTags.IsNullOrEmpty() ? null : TagsParser.Parse(projectTags)
        };

        try
        {
            var restClient = await _restClientService.CreateRestClient();

            // With an empty resource, the POST goes to the base URL itself with the DTO as the
            // JSON body.
            var request = new RestRequest(string.Empty);
            request.AddJsonBody(projectDto);

            var project = await restClient.Post<ProjectDto>(_baseUrl, request);
            _logger.Info($"Project {projectName} created with id {project.Id}");

            return project.Id;
        }
        catch (Exception ex)
        {
            throw new ProjectCreationException($"Could not create project {projectName}", ex);
        }
    }

    /// <summary>
    /// Replaces the project's teams and tags.
    /// </summary>
    public async Task UpdateProjectAsync(Guid projectId, UpdateProjectDto projectDto)
    {
        try
        {
            var restClient = await _restClientService.CreateRestClient();

            // The project id is passed as the resource, and the DTO's teams and tags go as the
            // JSON body.
            await restClient.Put(_baseUrl, projectId.ToString(), request => request.AddJsonBody(projectDto));
            _logger.Info($"Project {projectId} updated");
        }
        catch (Exception ex)
        {
            throw new ProjectUpdateException($"Could not update project {projectId}", ex);
        }
    }
}
