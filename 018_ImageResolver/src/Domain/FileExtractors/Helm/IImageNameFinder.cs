namespace ImageResolver.Domain.FileExtractors.Helm;

public interface IImageNameFinder
{
    /// <summary>
    /// Returns the scalars of the values file (<see cref="ImageResolver.Helm.Contracts.HelmValue"/>)
    /// and the image values of the deployment file: with a values file, a
    /// Dictionary&lt;string, string&gt; of the raw image values (templates included); without one
    /// (empty path), a Dictionary&lt;object, object&gt; of the finished image names only. The second
    /// item is null when the deployment file has no image.
    /// </summary>
    (List<dynamic> images, dynamic helmChartValuesYaml) ExtractImagesFromDeployment(string deploymentFile, string valuesFile);
}
