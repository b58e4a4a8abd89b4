/*
 * Fetches the policy evaluation results for one scan, by scan id, as a read-only collection.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ScaAppClient.ServiceClients.PolicyManagement.DTO;

namespace ScaAppClient.ServiceClients.PolicyManagement
{
    public interface IPolicyManagementServiceClient
    {
        Task<IReadOnlyCollection<PolicyDto>> GetPolicyEvaluationAsync(Guid scanId);
    }
}
