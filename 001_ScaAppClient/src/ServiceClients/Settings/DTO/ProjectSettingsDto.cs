/*
 * Project settings payload whose fields stay null when a value is unset.
 */
using Newtonsoft.Json;

namespace ScaAppClient.ServiceClients.Settings.DTO;

public class ProjectSettingsDto
{
    public bool? EnableExploitablePath { get; set; }
    
    public string PythonVersion { get; set; }
    public ProjectSettingsDto()
    {
    }
    
    /// <summary>
    /// Json.NET builds the object through this constructor, matching parameters to JSON properties
    /// by name.
    /// </summary>
    [JsonConstructor]
    public ProjectSettingsDto(bool? enableExploitablePath, string pythonVersion)
    {
        EnableExploitablePath = enableExploitablePath;
        PythonVersion = pythonVersion;
    }
}
