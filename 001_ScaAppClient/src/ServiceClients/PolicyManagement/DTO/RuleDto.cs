/*
 * One rule inside a PolicyDto, with its own violation flag.
 */
using System;

namespace ScaAppClient.ServiceClients.PolicyManagement.DTO;

public class RuleDto
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public bool IsViolated { get; set; }
}
