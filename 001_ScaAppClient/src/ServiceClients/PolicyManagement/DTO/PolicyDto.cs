/*
 * One policy evaluation result as deserialized by PolicyManagementServiceClient, with its rules,
 * violation flag and actions.
 */
using System;
using System.Collections.Generic;

namespace ScaAppClient.ServiceClients.PolicyManagement.DTO;

public class PolicyDto
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public bool IsViolated { get; set; }
    public List<RuleDto> Rules { get; set; }
    public ActionsDto Actions { get; set; }
}
