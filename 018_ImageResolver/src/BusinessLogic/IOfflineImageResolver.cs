using ImageResolver.Domain.Models;

namespace ImageResolver.BusinessLogic;

public interface IOfflineImageResolver
{
    /// <summary>
    /// The base images of the Dockerfiles (build arguments from the env files) and the images given
    /// by the user, without pulling or building anything.
    /// </summary>
    List<ImagePath> GetImageNamesAndPaths(string baseDirectory, IEnumerable<string> dockerfiles,
        IEnumerable<string> images, IEnumerable<string> dockerEnvFiles);
}
