/*
 * Stand-in for ImageResolverCli, the image-resolver tool that 016_PelderaSourceResolverDocker runs
 * (the tool itself is not available here). It answers the commands 016's command generator builds:
 *   ImageResolverCli                                  -> usage, exit 0 (the "is it installed" check)
 *   ImageResolverCli docker-files-scan --base-path=<dir> --docker-file-paths=<rel> [<rel>…]
 *       --scan-id=<id> --tenant-id=<t> --output-file-path=<file> --cache-dir=<dir>
 *       [--settings-file-paths=<rel> [<rel>…]] [--proxy-host= --proxy-port= --proxy-user= --proxy-password=]
 *   ImageResolverCli images-scan --images=<image> [<image>…] --scan-id=… --tenant-id=… --output-file-path=… --cache-dir=…
 * The work is done by 018_ImageResolver: the Dockerfiles' FROM images (build arguments from the
 * settings files) or the given images, read with syft. The result is written to the output file as
 * a ContainerResolutionResult (one entry per Dockerfile or image, one layer per image). The cache
 * folder and the proxy options are accepted and not used: syft takes a proxy from HTTPS_PROXY.
 */
using Autofac;
using ImageResolver;
using ImageResolver.BusinessLogic;
using ImageResolver.BusinessLogic.Syft;
using ImageResolver.Domain.Consts;
using ImageResolver.Domain.Models;
using Newtonsoft.Json;
using Peldera.Logging.Autofac.Extensions;
using Peldera.SourceResolver.PackageManagersDomain.Models.ContainerScan;
using ContainerPackage = Peldera.SourceResolver.PackageManagersDomain.Models.ContainerScan.ContainerPackage;

if (args.Length == 0)
{
    Console.WriteLine("Usage: ImageResolverCli docker-files-scan|images-scan --output-file-path=<file> …");
    return 0;
}

var options = ParseOptions(args.Skip(1));
var builder = new ContainerBuilder();
builder.RegisterExtendedLoggerModule();
builder.RegisterImageResolver(false);
await using var container = builder.Build();

var basePath = options.GetValueOrDefault("base-path")?.FirstOrDefault() ?? Environment.CurrentDirectory;
var imagePaths = args[0] switch
{
    "docker-files-scan" => container.Resolve<IOfflineImageResolver>().GetImageNamesAndPaths(basePath,
        options.GetValueOrDefault("docker-file-paths") ?? new List<string>(), null,
        options.GetValueOrDefault("settings-file-paths") ?? new List<string>()),
    "images-scan" => container.Resolve<IOfflineImageResolver>().GetImageNamesAndPaths(basePath,
        new List<string>(), options.GetValueOrDefault("images"), new List<string>()),
    _ => null
};

if (imagePaths == null || !options.ContainsKey("output-file-path"))
{
    Console.Error.WriteLine($"Unknown command or missing --output-file-path: {string.Join(' ', args)}");
    return 1;
}

var syft = container.Resolve<ISyftImageResolver>();
var resolution = syft.IsSyftInstalled(basePath)
    ? await syft.GetContainerResolutionFromBuiltImages(imagePaths, basePath,
        options.GetValueOrDefault("scan-id")?.FirstOrDefault(), options.GetValueOrDefault("tenant-id")?.FirstOrDefault())
    : new ImageResolver.Domain.ContainerResolution();

var layers = new Dictionary<string, ContainerLayer>();
var resolvedImages = new List<ResolvedDockerImage>();
foreach (var image in resolution.ContainerImages)
{
    var packages = resolution.ContainerPackages.Where(p => p.ImageId == image.ImageId)
        .Select(p => new ContainerPackage(p.Name, p.Version, p.Type, p.SourceName, p.SourceVersion, p.Licenses))
        .ToList();
    layers[image.ImageId] = new ContainerLayer(string.Empty, packages);

    var (registry, host, imageName) = GetRegistry(image.ImageName);
    var stage = new ContainerStage(registry, host, imageName, image.ImageTag, string.Empty, image.ImageId,
        image.Distribution ?? string.Empty, image.ImageId);
    foreach (var location in image.ImageLocations)
    {
        var path = location.Origin == ImageOrigin.UserInput ? image.ImageName + ":" + image.ImageTag : location.Path;
        var resolved = resolvedImages.FirstOrDefault(r => r.Path == path);
        if (resolved == null)
        {
            resolvedImages.Add(new ResolvedDockerImage(path, new List<ContainerStage> { stage }));
        }
        else
        {
            resolved.Stages = resolved.Stages.Append(stage).ToList();
        }
    }
}

var outputFile = options["output-file-path"].First();
File.WriteAllText(outputFile, JsonConvert.SerializeObject(new ContainerResolutionResult(resolvedImages, layers)));
Console.WriteLine($"Resolved {resolution.ContainerImages.Count} images into {outputFile}");
return 0;

// "--name=value more values --next=…": the words after an option belong to it.
static Dictionary<string, List<string>> ParseOptions(IEnumerable<string> words)
{
    var options = new Dictionary<string, List<string>>();
    List<string> current = null;
    foreach (var word in words)
    {
        if (word.StartsWith("--"))
        {
            var parts = word[2..].Split('=', 2);
            options[parts[0]] = current = new List<string>();
            if (parts.Length > 1 && parts[1].Length > 0)
            {
                current.Add(parts[1]);
            }
        }
        else
        {
            current?.Add(word);
        }
    }

    return options;
}

// "host/name" when the first part looks like a host, else Docker Hub.
static (ContainerRegistry, string, string) GetRegistry(string imageName)
{
    var firstPart = imageName.Split('/')[0];
    var hasHost = imageName.Contains('/') && (firstPart.Contains('.') || firstPart.Contains(':') || firstPart == "localhost");
    var host = hasHost ? firstPart : "docker.io";
    var registry = host switch
    {
        "docker.io" or "index.docker.io" or "registry-1.docker.io" => ContainerRegistry.DockerHub,
        "mcr.microsoft.com" => ContainerRegistry.Microsoft,
        _ when host.Contains(".ecr.") => ContainerRegistry.AwsEcr,
        _ => ContainerRegistry.Unknown
    };
    return (registry, host, hasHost ? imageName[(firstPart.Length + 1)..] : imageName);
}
