/*
 * Body for a project PUT, carrying only teams and tags; Map builds one from a fetched ProjectDto.
 */
using System.Collections.Generic;

namespace ScaAppClient.ServiceClients.ProjectManagement.DTO;

public class UpdateProjectDto
{
    public IReadOnlyCollection<string> AssignedTeams { get; set; }
    public IDictionary<string, string> Tags { get; set; }

    public static UpdateProjectDto Map(ProjectDto dto)
    {
        // Copies references, so the update shares the same collection instances as the source
        // ProjectDto.
        return new UpdateProjectDto
        {
            AssignedTeams = dto.AssignedTeams,
            Tags = dto.Tags
        };
    }
}
