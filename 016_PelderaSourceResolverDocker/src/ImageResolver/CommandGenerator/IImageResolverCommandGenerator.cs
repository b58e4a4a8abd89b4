/*
 * Declares how image-resolver CLI command lines are composed for Dockerfile scans and for image
 * scans, and where the CLI executable and its logs are located.
 */
using System.Collections.Generic;
using Peldera.SourceResolver.Infrastructure.HttpRequests;

namespace Peldera.SourceResolver.Docker.ImageResolver.CommandGenerator;

public interface IImageResolverCommandGenerator
{
    string BuildDockerFilesResolutionCommand(
        string baseDirectory,
        string scanId,
        string tenantId,
        string outputFilePath,
        IEnumerable<string> relativeDockerFilePaths,
        IEnumerable<string>? relativeSettingsFilePaths = null,
        Proxy? proxy = null,
        string cacheFolderPath = null);
        
    string BuildImagesResolutionCommand(
        IEnumerable<string> images,
        string scanId,
        string tenantId,
        string outputFilePath,
        string cacheFolderPath,
        Proxy? proxy = null);

    string GetLogsDirectory();
    
    /// <summary>
    /// Used both to build commands and to check that the CLI can be run.
    /// </summary>
    string ExecutablePath { get; }

    string ExecutableDirectory { get; }
}
