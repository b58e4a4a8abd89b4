/*
 * Fetches policy evaluation results for one scan from the policy-management endpoint under the
 * configured server URL. Each call asks IRestClientService for a REST client and adds the scan id
 * as the reportId query parameter through a request adapter. Error logs are suppressed for the
 * GET. Callers always receive a collection, because a null or empty result is logged and replaced
 * by an empty list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Peldera.Infra;
using Peldera.MicroserviceCommunication.ApiClient;
using Peldera.MicroserviceCommunication.ApiClient.MicroserviceRestClientStateProviderExtensions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging;
using ScaAppClient.ServiceClients.PolicyManagement.DTO;

namespace ScaAppClient.ServiceClients.PolicyManagement;

public class PolicyManagementServiceClient : IPolicyManagementServiceClient
{
    private readonly IRestClientService _restClientService;
    private readonly IExtendedLogger _logger;
    private readonly string _baseUrl;

    public PolicyManagementServiceClient(
        IScaAppClientConfiguration clientConfiguration,
        IRestClientService restClientService,
        IExtendedLogger logger)
    {
        _logger = logger;
        _restClientService = restClientService;
        _baseUrl = $"{clientConfiguration.ServerUrl}/policy-management";
    }

    public async Task<IReadOnlyCollection<PolicyDto>> GetPolicyEvaluationAsync(Guid scanId)
    {
        var restClient = await _restClientService.CreateRestClient();

        restClient.AddRestRequestAdapter(request => request.AddQueryParameter("reportId", scanId.ToString()));

        var policies = await restClient
            .WithoutErrorLogs()
            .Get<List<PolicyDto>>(_baseUrl, "policy-evaluation");

        if (policies.IsNullOrEmpty())
        {
            _logger.Info("No policies received from policy management service");
            return new List<PolicyDto>();
        }

        return policies;
    }
}
