using ImageResolver.Domain.ScaResolver;

namespace ImageResolver.Domain;

public interface IImageSourceCodeResolver
{
    /// <summary>
    /// Finds the images of the project and given by the user and resolves their packages. Failures
    /// come back as an invalid response, not as an exception.
    /// </summary>
    Task<ImagesSourceCodeResolverResponse> ExtractImagesAndResolvePackages(SourceCodeScanModel input);
}
