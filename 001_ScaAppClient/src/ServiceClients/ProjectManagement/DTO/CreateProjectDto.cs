/*
 * Body posted to create a project. Name carries [Required], and a null Tags means no tags were
 * given.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ScaAppClient.ServiceClients.ProjectManagement.DTO;

public sealed class CreateProjectDto
{
    [Required]
    public string Name { get; set; }
    public IReadOnlyCollection<string> AssignedTeams { get; set; }
    public IDictionary<string, string> Tags { get; set; }
}
