/*
 * Policy actions as deserialized from the policy service, carrying only the BreakBuild flag.
 */
namespace ScaAppClient.ServiceClients.PolicyManagement.DTO;

public class ActionsDto
{
    public bool BreakBuild { get; set; }
}
