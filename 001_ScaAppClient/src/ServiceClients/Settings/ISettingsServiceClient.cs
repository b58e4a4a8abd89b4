/*
 * Reads a project's settings and writes them back by project id, using the same DTO for both.
 */
using System;
using System.Threading.Tasks;
using ScaAppClient.ServiceClients.Settings.DTO;

namespace ScaAppClient.ServiceClients.Settings;

public interface ISettingsServiceClient
{
    Task<ProjectSettingsDto> GetProjectSettings(Guid projectId);
    Task UpsertProjectSettings(Guid projectId, ProjectSettingsDto projectSettingsDto);
}
