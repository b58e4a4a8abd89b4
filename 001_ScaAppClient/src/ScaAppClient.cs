/*
 * Front door over the access-control, project, scan-runner, risk, policy, settings and BFF service
 * clients. AuthenticateAsync passes credentials to access control, and GetOrCreateProjectAsync
 * turns a project name into an id. AnalyzeRiskAsync starts a scan and then polls its status until
 * it is Done or Failed or the configured retry limit runs out. The report summary comes from risk
 * management and is then filled in with container vulnerability counters from the BFF client. Most
 * methods check their arguments with Ensure and then hand the call to one service client.
 */
using Peldera.Logging.Abstractions.Interfaces;
using ScaAppClient.ServiceClients.AccessControl;
using ScaAppClient.ServiceClients.PolicyManagement;
using ScaAppClient.ServiceClients.PolicyManagement.DTO;
using ScaAppClient.ServiceClients.ProjectManagement;
using ScaAppClient.ServiceClients.ProjectManagement.DTO;
using ScaAppClient.ServiceClients.RiskReport;
using ScaAppClient.ServiceClients.ScanService;
using ScaAppClient.ServiceClients.Settings;
using ScaAppClient.ServiceClients.Settings.DTO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Peldera.Infra;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using ScaAppClient.ServiceClients.RiskReport.DTO;
using TaskExtensions = Peldera.Infra.TaskExtensions;
using ImageResolver.Domain;

namespace ScaAppClient
{
    public sealed class ScaAppClient : IScaAppClient
    {
        private readonly IAccessControlClient _accessControlClient;
        private readonly IPolicyManagementServiceClient _policyManagementServiceClient;
        private readonly ISettingsServiceClient _settingsServiceClient;
        private readonly IExtendedLogger _logger;
        private readonly IProjectManagementServiceClient _projectManagementServiceClient;
        private readonly IRiskManagementServiceClient _riskManagementServiceClient;
        private readonly IScaAppClientConfiguration _scaAppConfiguration;
        private readonly IScanRunnerClient _scanRunnerClient;
        private readonly IBffServiceClient _bffServiceClient;

        public ScaAppClient(IScaAppClientConfiguration scaAppClientConfiguration,
            IScanRunnerClient scanRunnerClient,
            IAccessControlClient accessControlClient,
            IProjectManagementServiceClient projectManagementServiceClient,
            IRiskManagementServiceClient riskManagementServiceClient,
            IPolicyManagementServiceClient policyManagementServiceClient,
            ISettingsServiceClient settingsServiceClient,
            IBffServiceClient bffServiceClient,
            IExtendedLogger logger)
        {
            _scaAppConfiguration = scaAppClientConfiguration;
            _scanRunnerClient = scanRunnerClient;
            _accessControlClient = accessControlClient;
            _projectManagementServiceClient = projectManagementServiceClient;
            _riskManagementServiceClient = riskManagementServiceClient;
            _policyManagementServiceClient = policyManagementServiceClient;
            _settingsServiceClient = settingsServiceClient;
            _bffServiceClient = bffServiceClient;
            _logger = logger;
        }

        public async Task AuthenticateAsync(AccessControlCredentials accessControlCredentials)
        {
            Ensure.NotNull(nameof(accessControlCredentials), accessControlCredentials);
            await _accessControlClient.AuthenticateAsync(accessControlCredentials);
        }

        public async Task<Guid> GetOrCreateProjectAsync(string projectName)
        {
            Ensure.NotNullOrWhitespace(nameof(projectName), projectName);

            // A null lookup means no project has this name. A new project is then created with the
            // configured teams and tags, and its id is returned without the update step below.
            var existingProject = await _projectManagementServiceClient.GetProjectIdAsync(projectName);
            if (existingProject == null)
            {
                return await _projectManagementServiceClient.CreateProjectAsync(projectName, _scaAppConfiguration.ProjectTeams, _scaAppConfiguration.ProjectTags);
            }

            // An existing project is updated only when the configuration supplies teams or tags.
            // If both are empty, no request is sent and the current id is returned.
            if (!_scaAppConfiguration.ProjectTeams.IsNullOrEmpty() || !_scaAppConfiguration.ProjectTags.IsNullOrEmpty())
            {
                // The request starts from the project's current values so that an empty configured
                // list keeps what the project already has. For example, with tags configured and
                // teams empty, AssignedTeams stays as it was.
                var request = UpdateProjectDto.Map(existingProject);
                request.AssignedTeams = !_scaAppConfiguration.ProjectTeams.IsNullOrEmpty() ? _scaAppConfiguration.ProjectTeams : request.AssignedTeams;
                // Tags go through TagsParser, so a repeated tag key keeps its last value.
                request.Tags = !_scaAppConfiguration.ProjectTags.IsNullOrEmpty() ? TagsParser.Parse(_scaAppConfiguration.ProjectTags) : request.Tags;
                await _projectManagementServiceClient.UpdateProjectAsync(existingProject.Id, request);
            }
            
            return existingProject.Id;
        }

        public async Task<ScaAppResult> AnalyzeRiskAsync(SourceResolverResult sourceResolverResult, string sastResult, ContainerResolution containerResolution, Guid projectId, string version, IReadOnlyCollection<FileStream> manifestFiles, IEnumerable<string> scanTags)
        {
            Ensure.NotNull(nameof(sourceResolverResult), sourceResolverResult);

            // The id returned here identifies the scan for polling and also becomes the report id
            // below.
            var scanId = await _scanRunnerClient.StartScanAsync(sourceResolverResult, sastResult, containerResolution, projectId, version, manifestFiles, scanTags);

            // This call waits for the whole polling loop before a result is built.
            var scanStatusCode = await SampleRequestStateUntilFinishedAsync(scanId);

            return new ScaAppResult
            {
                ScanId = scanId,
                ScanStatusCode = scanStatusCode,
                RiskReportId = scanStatusCode == ScanStatusCode.Done ? scanId : Guid.Empty
            };
        }

        public async Task<ScanStatusCode> GetScanStatusAsync(Guid scanId)
        {
            Ensure.NotNull(nameof(scanId), scanId);

            return await _riskManagementServiceClient.GetScanStatusAsync(scanId);
        }

        public async Task<RiskReportSummaryDto> GetRiskReportSummaryAsync(Guid riskReportId)
        {
            Ensure.NotNull(nameof(riskReportId), riskReportId);

            var riskReportSummary = await _riskManagementServiceClient.GetRiskReportSummaryAsync(riskReportId);
            
            // The summary object is changed in place before it is returned.
            await EnrichWithContainersResults(riskReportId, riskReportSummary);
            
            return riskReportSummary;
        }

        private async Task EnrichWithContainersResults(Guid riskReportId, RiskReportSummaryDto riskReportSummaryDto)
        {
            var containerVulnerabilities = await GetContainersRiskCountersAsync(riskReportId);
            // When the BFF returns no counters, the container counts stay exactly as risk
            // management sent them.
            if (containerVulnerabilities == null) return;
            
            riskReportSummaryDto.HighContainersVulnerabilityCount = containerVulnerabilities.HighVulnerabilityCount;
            riskReportSummaryDto.MediumContainersVulnerabilityCount = containerVulnerabilities.MediumVulnerabilityCount;
            riskReportSummaryDto.LowContainersVulnerabilityCount = containerVulnerabilities.LowVulnerabilityCount;
            riskReportSummaryDto.UnknownContainersVulnerabilityCount = containerVulnerabilities.UnknownVulnerabilityCount;
        }

        /// <summary>
        /// EnrichWithContainersResults passes a risk report id here as the scan id. This matches
        /// because AnalyzeRiskAsync sets RiskReportId equal to ScanId.
        /// </summary>
        public async Task<ContainerVulnerabilitiesCount> GetContainersRiskCountersAsync(Guid scanId)
        {
            Ensure.NotNull(nameof(scanId), scanId);

            return await _bffServiceClient.GetContainerVulnerabilitiesCountersAsync(scanId);
        }

        public async Task<IReadOnlyCollection<RiskReportWarningDto>> GetRiskReportWarningsAsync(Guid riskReportId)
        {
            Ensure.NotNull(nameof(riskReportId), riskReportId);

            return await _riskManagementServiceClient.GetRiskReportWarningsAsync(riskReportId);
        }

        public async Task<IReadOnlyCollection<PolicyDto>> GetPolicyEvaluationAsync(Guid scanId)
        {
            Ensure.NotNull(nameof(scanId), scanId);

            return await _policyManagementServiceClient.GetPolicyEvaluationAsync(scanId);
        }

        public Task<ProjectSettingsDto> GetProjectSettings(Guid projectId)
        {
            Ensure.NotNull(nameof(projectId), projectId);
            
            // The settings client's task is returned directly without an await, so any exception
            // surfaces where the caller awaits it.
            return _settingsServiceClient.GetProjectSettings(projectId);
        }

        public Task UpsertProjectSettings(Guid projectId, ProjectSettingsDto projectSettingsDto)
        {
            Ensure.NotNull(nameof(projectId), projectId);
            Ensure.NotNull(nameof(projectSettingsDto), projectSettingsDto);
            
            return _settingsServiceClient.UpsertProjectSettings(projectId, projectSettingsDto);
        }

        private async Task<ScanStatusCode> SampleRequestStateUntilFinishedAsync(Guid scanId)
        {
            // A lambda is used so that each polling round makes a fresh status request instead of
            // reusing one task.
            var scanFuture = () => GetScanStatusAsync(scanId);

            // The delay between polls is configured in seconds. The stop predicate accepts only
            // the two final states, Failed and Done, so every other status keeps polling until
            // maxRetries is reached.
            return await TaskExtensions.RunPeriodicUntilAsync(scanFuture,
                TimeSpan.FromSeconds(_scaAppConfiguration.ScanReportWaitForFinishDelayInSeconds),
                cancellationToken: default,
                (ScanStatusCode status) => status == ScanStatusCode.Failed || status == ScanStatusCode.Done,
                maxRetries: _scaAppConfiguration.ScanReportMaxRetries);
        }
    }
}
