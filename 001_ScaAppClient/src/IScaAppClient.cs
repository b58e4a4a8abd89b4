/*
 * Top-level contract for the SCA service. It authenticates and resolves a project id by name. It
 * starts a risk analysis from resolved sources, SAST output, container data and manifest streams.
 * It then reads scan status, the report summary, warnings, policy results and project settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ImageResolver.Domain;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using ScaAppClient.ServiceClients.AccessControl;
using ScaAppClient.ServiceClients.PolicyManagement.DTO;
using ScaAppClient.ServiceClients.RiskReport.DTO;
using ScaAppClient.ServiceClients.Settings.DTO;

namespace ScaAppClient
{
    public interface IScaAppClient
    {
        Task AuthenticateAsync(AccessControlCredentials accessControlCredentials);

        Task<Guid> GetOrCreateProjectAsync(string projectName);

        Task<ScaAppResult> AnalyzeRiskAsync(
            SourceResolverResult sourceResolverResult,
            string sastResult,
            ContainerResolution containerResolution,
            Guid projectId,
            string version,
            IReadOnlyCollection<FileStream> manifestFiles,
            IEnumerable<string> scanTags);

        Task<ScanStatusCode> GetScanStatusAsync(Guid scanId);

        /// <summary>
        /// Summary and warnings are keyed by a risk report id, while status and policy evaluation
        /// take a scan id.
        /// </summary>
        Task<RiskReportSummaryDto> GetRiskReportSummaryAsync(Guid riskReportId);

        Task<IReadOnlyCollection<RiskReportWarningDto>> GetRiskReportWarningsAsync(Guid riskReportId);

        Task<IReadOnlyCollection<PolicyDto>> GetPolicyEvaluationAsync(Guid scanId);

        Task<ProjectSettingsDto> GetProjectSettings(Guid projectId);
        Task UpsertProjectSettings(Guid projectId, ProjectSettingsDto projectSettingsDto);
    }
}
