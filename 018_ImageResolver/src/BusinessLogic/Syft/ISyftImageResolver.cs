using ImageResolver.Domain;
using ImageResolver.Domain.Models;

namespace ImageResolver.BusinessLogic.Syft;

public interface ISyftImageResolver
{
    /// <summary>
    /// Whether "syft version" runs, from the given folder.
    /// </summary>
    bool IsSyftInstalled(string workingDirectory);

    /// <summary>
    /// Reads the packages of each distinct image with syft; an image syft cannot read is kept with
    /// no packages.
    /// </summary>
    Task<ContainerResolution> GetContainerResolutionFromBuiltImages(List<ImagePath> images, string baseDirectory,
        string scanId, string tenantId);
}
