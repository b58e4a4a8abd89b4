/*
 * Project lookup and maintenance: find a project by name, create one with teams and tags and get
 * its Guid, or update a project by id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ScaAppClient.ServiceClients.ProjectManagement.DTO;

namespace ScaAppClient.ServiceClients.ProjectManagement
{
    public interface IProjectManagementServiceClient
    {
        /// <summary>
        /// Returns a ProjectDto rather than a bare id.
        /// </summary>
        Task<ProjectDto> GetProjectIdAsync(string projectName);

        Task<Guid> CreateProjectAsync(
            string projectName,
            IReadOnlyCollection<string> assignedTeams,
            IEnumerable<string> projectTags);

        Task UpdateProjectAsync(Guid projectId, UpdateProjectDto projectDto);
    }
}
