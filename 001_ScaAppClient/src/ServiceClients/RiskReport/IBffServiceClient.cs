/*
 * Retrieves container vulnerability counters for a scan, by scan id.
 */
using System;
using System.Threading.Tasks;
using ScaAppClient.ServiceClients.RiskReport.DTO;

namespace ScaAppClient.ServiceClients.RiskReport
{
    public interface IBffServiceClient
    {
        Task<ContainerVulnerabilitiesCount> GetContainerVulnerabilitiesCountersAsync(Guid scanId);
    }
}
