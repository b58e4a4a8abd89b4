/*
 * Returns true when at least one policy is violated and its actions ask to break the build.
 */
using ScaAppClient.ServiceClients.PolicyManagement.DTO;
using System.Collections.Generic;
using System.Linq;

namespace ScaResolver
{
    public static class PolicyViolationCalculator
    {
        public static bool ShouldBreakBuild(IEnumerable<PolicyDto> policies)
        {
            // Null Actions count as no break; an empty sequence returns false.
            return policies.Any(p => p.IsViolated && (p.Actions?.BreakBuild ?? false));
        }
    }
}
