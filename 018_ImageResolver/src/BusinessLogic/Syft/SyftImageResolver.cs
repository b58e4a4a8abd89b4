/*
 * Builds one ContainerImage per distinct image reference and fills it from syft's JSON report of
 * that image. References are grouped by their exact string, and each image keeps its de-duplicated
 * file locations. The raw syft output is cached under a "syft-image:" key, so a later read of the
 * same reference skips the syft run. A failed run or unreadable output marks the image Failed,
 * uses its reference as the id and adds no packages. Otherwise the image gets syft's id,
 * distribution and Resolved status, and each syft artifact becomes a ContainerPackage tied to the
 * image through ImageId.
 */
using ImageResolver.BusinessLogic.AuthorizationToken.DockerHub;
using ImageResolver.BusinessLogic.Cache;
using ImageResolver.BusinessLogic.Os;
using ImageResolver.Domain;
using ImageResolver.Domain.Models;
using ImageResolver.Domain.PackageNameExtractor;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Peldera.CommandLineExecution.Abstractions;
using Peldera.Distributed.Cache;
using Peldera.Logging.Abstractions.Interfaces;

namespace ImageResolver.BusinessLogic.Syft;

public class SyftImageResolver : ISyftImageResolver
{
    private const string ResolvedStatus = "Resolved";
    private const string FailedStatus = "Failed";
    private const string CacheKeyPrefix = "syft-image:";

    private readonly ICommandLineService _commandLineService;
    private readonly IImageResolverInfrastructureConfiguration _configuration;
    private readonly IDockerHubConfiguration _dockerHubConfiguration;
    private readonly IDockerCacheConfiguration _cacheConfiguration;
    private readonly IDistributedCacheProvider _cacheProvider;
    private readonly IPackageNameBuilder _packageNameBuilder;
    private readonly IOsInfoProvider _osInfoProvider;
    private readonly IExtendedLogger _logger;

    public SyftImageResolver(ICommandLineService commandLineService,
        IImageResolverInfrastructureConfiguration configuration, IDockerHubConfiguration dockerHubConfiguration,
        IDockerCacheConfiguration cacheConfiguration, IDistributedCacheProvider cacheProvider,
        IPackageNameBuilder packageNameBuilder, IOsInfoProvider osInfoProvider, IExtendedLogger logger)
    {
        _commandLineService = commandLineService;
        _configuration = configuration;
        _dockerHubConfiguration = dockerHubConfiguration;
        _cacheConfiguration = cacheConfiguration;
        _cacheProvider = cacheProvider;
        _packageNameBuilder = packageNameBuilder;
        _osInfoProvider = osInfoProvider;
        _logger = logger;
    }

    public bool IsSyftInstalled(string workingDirectory)
    {
        try
        {
            // Blocks on the asynchronous command so the check stays synchronous. A run that does
            // not succeed returns false through Success, and an exception is logged at debug level
            // and also returns false.
            return _commandLineService.ExecuteAsync(_configuration.SyftExecutablePath, new[] { "version" }, workingDirectory)
                .GetAwaiter().GetResult().Success;
        }
        catch (Exception e)
        {
            _logger.Debug("Could not run syft", e);
            return false;
        }
    }

    public async Task<ContainerResolution> GetContainerResolutionFromBuiltImages(List<ImagePath> images,
        string baseDirectory, string scanId, string tenantId)
    {
        var resolution = new ContainerResolution();

        // Grouping uses the exact reference string. Two files naming the same string share one
        // entry and one syft run, while "app:1" and "app:1.0" are read separately.
        foreach (var imageGroup in images.GroupBy(i => i.Image))
        {
            var imageInfo = ImageInfo.Parse(imageGroup.Key);
            // When the reference has no tag, ImageTag falls back to the digest. For
            // "app@sha256:abc", Parse gives Name "app", Tag null and Digest "sha256:abc", so
            // ImageTag is "sha256:abc". Locations are de-duplicated on the (Path, Origin) pair.
            var containerImage = new ContainerImage
            {
                ImageName = imageInfo.Name,
                ImageTag = string.IsNullOrEmpty(imageInfo.Tag) ? imageInfo.Digest : imageInfo.Tag,
                ImageLocations = imageGroup
                    .Select(i => new ImageLocation { Path = i.Path, Origin = i.ImageOrigin })
                    .DistinctBy(l => (l.Path, l.Origin))
                    .ToList()
            };
            // The image is added before syft runs, so an image syft cannot read still appears in
            // the result with Failed status.
            resolution.ContainerImages.Add(containerImage);

            // Each image is awaited before the next one starts, so syft reads images one at a
            // time.
            var syftOutput = await ReadImage(imageGroup.Key, baseDirectory, scanId);
            if (syftOutput == null)
            {
                containerImage.ImageId = imageGroup.Key;
                containerImage.Status = FailedStatus;
                continue;
            }

            // The id is taken from source.metadata.imageID, then source.id, then the reference
            // string. CreatePackage copies it into each package, so it must be set before the
            // packages below are built.
            containerImage.ImageId = Scalar(syftOutput.Source?.Metadata, "imageID") ?? syftOutput.Source?.Id ?? imageGroup.Key;
            // Also set before the packages are created, because each package copies
            // image.Distribution.
            containerImage.Distribution = _osInfoProvider.GetDistribution(syftOutput.Distro);
            containerImage.Status = ResolvedStatus;
            resolution.ContainerPackages.AddRange(syftOutput.Artifacts.Select(a => CreatePackage(a, containerImage)));
        }

        // The image count includes Failed images, not just resolved ones.
        _logger.Info($"Syft read {resolution.ContainerPackages.Count} packages from {resolution.ContainerImages.Count} images",
            new { scanId, tenantId });
        return resolution;
    }

    private async Task<SyftOutput> ReadImage(string image, string baseDirectory, string scanId)
    {
        // The key holds only the prefix and the reference string, not the scan or tenant. Any scan
        // of the same reference therefore reuses the entry until ImageCacheExpirationInMinutes
        // passes.
        var cacheKey = CacheKeyPrefix + image;
        var output = await _cacheProvider.GetValue<string>(cacheKey);

        if (output == null)
        {
            // Runs "<image> -o json -q" in baseDirectory, so the JSON report is read from standard
            // output, together with any registry credentials.
            var result = await _commandLineService.ExecuteAsync(_configuration.SyftExecutablePath,
                new[] { image, "-o", "json", "-q" }, baseDirectory, GetRegistryCredentials());
            // A failed run is logged and not cached, so the next request for the image runs syft
            // again.
            if (!result.Success)
            {
                _logger.Warning($"Syft could not read image {image} (exit code {result.ExitCode}): {result.Error}", new { scanId });
                return null;
            }

            output = result.Output;
            // Output is stored before it is parsed, so the entry is kept even if deserialisation
            // below fails, until it expires.
            await _cacheProvider.PutValue(cacheKey, output, TimeSpan.FromMinutes(_cacheConfiguration.ImageCacheExpirationInMinutes));
        }

        try
        {
            // A JsonException yields null, which the caller turns into a Failed image, just like a
            // failed syft run.
            return JsonConvert.DeserializeObject<SyftOutput>(output);
        }
        catch (JsonException e)
        {
            _logger.Warning($"Could not read the syft output of image {image}", e, new { scanId });
            return null;
        }
    }

    /// <summary>
    /// Docker Hub credentials, when configured, in syft's registry authentication variables.
    /// </summary>
    private Dictionary<string, string> GetRegistryCredentials()
    {
        // The variables are added only when both username and token are non-blank; otherwise the
        // dictionary is empty.
        var variables = new Dictionary<string, string>();
        if (!string.IsNullOrWhiteSpace(_dockerHubConfiguration.DockerhubUsername) &&
            !string.IsNullOrWhiteSpace(_dockerHubConfiguration.DockerhubToken))
        {
            // The authority is the Docker Hub registry host, so these credentials apply only to
            // Docker Hub pulls.
            variables["SYFT_REGISTRY_AUTH_AUTHORITY"] = "index.docker.io";
            variables["SYFT_REGISTRY_AUTH_USERNAME"] = _dockerHubConfiguration.DockerhubUsername;
            variables["SYFT_REGISTRY_AUTH_PASSWORD"] = _dockerHubConfiguration.DockerhubToken;
        }

        return variables;
    }

    private ContainerPackage CreatePackage(SyftArtifact artifact, ContainerImage image)
    {
        var metadata = artifact.Metadata;
        // Licenses accept both plain strings and objects with a "value" property; blank entries
        // are dropped and duplicates removed. For example, ["MIT", {"value":"MIT"}, {"value":""}]
        // becomes ["MIT"]. Location paths are de-duplicated.
        return new ContainerPackage
        {
            Id = artifact.Id,
            ImageId = image.ImageId,
            Name = _packageNameBuilder.BuildName(artifact),
            Version = artifact.Version,
            Type = artifact.Type,
            // deb: source/sourceVersion, apk: originPackage, rpm: sourceRpm
            SourceName = Scalar(metadata, "source") ?? Scalar(metadata, "originPackage") ?? Scalar(metadata, "sourceRpm"),
            SourceVersion = Scalar(metadata, "sourceVersion"),
            Distribution = image.Distribution,
            Licenses = (artifact.Licenses ?? new JArray())
                .Select(l => l.Type == JTokenType.String ? l.Value<string>() : l.Value<string>("value"))
                .Where(l => !string.IsNullOrWhiteSpace(l))
                .Distinct()
                .ToList(),
            Locations = artifact.Locations.Select(l => l.Path).Distinct().ToList()
        };
    }

    /// <summary>
    /// Returns text only for a non-null JValue, so numbers come back as their string form. A null
    /// object, a missing property, a JSON null, an object or an array all give null, which lets the
    /// ?? chains above fall through to the next property.
    /// </summary>
    private static string Scalar(JObject jObject, string propertyName) =>
        jObject?[propertyName] is JValue { Value: not null } value ? value.Value.ToString() : null;
}
