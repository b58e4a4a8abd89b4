/*
 * Runs the image source-code resolver end to end. The constructor writes a project with three
 * Dockerfiles, a .env file, a compose file and a Helm chart. It also writes an images.json, keyed
 * by image reference, that the syft script in stubs answers from. Each test builds its own Autofac
 * container through BuildContainer, pointing SyftExecutablePath at the script or at a missing
 * file. It then calls ExtractImagesAndResolvePackages and checks the images, where each was found,
 * and the packages from the syft documents.
 */
using Autofac;
using ImageResolver;
using ImageResolver.Domain;
using ImageResolver.Domain.Consts;
using ImageResolver.Domain.FileExtractors.FilesExtractor;
using ImageResolver.Domain.Models;
using ImageResolver.Domain.ScaResolver;
using Newtonsoft.Json.Linq;
using Peldera.Logging.Autofac.Extensions;
using Xunit;
using static Security.Tests.ProgramRunner;

namespace Security.Tests.Containers;

/// <summary>
/// Container scan through 018's RegisterImageResolver(false): images from Dockerfiles (ARG from .env),
/// a compose file, a Helm chart and --images, packages read by the syft stand-in (stubs/syft).
/// </summary>
public sealed class ContainerImageResolutionTests : IDisposable
{
    private static readonly string SyftStub = Path.Combine(StubFolder("syft"), "syft");
    private readonly string _project = ProgramRunner.NewFolder();
    private readonly string _syftImages = ProgramRunner.NewFolder();

    public ContainerImageResolutionTests()
    {
        // The tag comes from BASE_TAG in the .env beside it, giving alpine:3.19. The second FROM
        // names the build stage, not an image, so alpine is expected once with one location.
        Write(_project, "app/Dockerfile", "ARG BASE_TAG\nFROM alpine:${BASE_TAG} AS build\nRUN make\nFROM build\n");
        Write(_project, "app/.env", "# build arguments\nBASE_TAG=3.19\n");
        // The --platform flag and the line continuation must be passed over to reach
        // python:3.12-slim, and FROM scratch is not among the expected images.
        Write(_project, "worker/Dockerfile", "FROM --platform=linux/amd64 \\\n    python:3.12-slim\nFROM scratch\n");
        // A Dockerfile without FROM adds no image.
        Write(_project, "notes/Dockerfile", "# no FROM here\nRUN echo hello\n");
        // Two images, one of them quoted. The local service has only build and adds none.
        Write(_project, "docker-compose.yml",
            "services:\n  web:\n    image: nginx:1.25\n  db:\n    image: \"postgres:16\"\n  local:\n    build: .\n");
        Write(_project, "charts/api/Chart.yaml", "apiVersion: v2\nname: api\nversion: 0.1.0\n");
        Write(_project, "charts/api/values.yaml", "image:\n  repository: ghcr.io/acme/api\n  tag: \"2.0.1\"\nreplicaCount: 1\n");
        // The image is built from the repository and tag in values.yaml, expected as one image
        // with this template as its location.
        Write(_project, "charts/api/templates/deployment.yaml",
            "apiVersion: apps/v1\nkind: Deployment\nspec:\n  template:\n    spec:\n      containers:\n" +
            "        - name: api\n          image: \"{{ .Values.image.repository }}:{{ .Values.image.tag | default .Chart.AppVersion }}\"\n");

        // Only three images have syft documents. The other three the scan finds get no packages,
        // and postgres:16 is expected with status Failed.
        File.WriteAllText(Path.Combine(_syftImages, "images.json"), new JObject
        {
            ["alpine:3.19"] = SyftDocument("sha256:alpine", "alpine", "3.19.1",
                Artifact("musl", "1.2.4-r2", "apk", new JObject { ["originPackage"] = "musl" }, "MIT"),
                Artifact("busybox", "1.36.1-r15", "apk", null, "GPL-2.0-only")),
            ["nginx:1.25"] = SyftDocument("sha256:nginx", "debian", "12",
                Artifact("libssl3", "3.0.11-1", "deb", new JObject { ["source"] = "openssl", ["sourceVersion"] = "3.0.11-1" }, "Apache-2.0")),
            ["ghcr.io/acme/api:2.0.1"] = SyftDocument("sha256:api", "debian", "12",
                Artifact("jackson-databind", "2.15.2", "java-archive",
                    new JObject { ["pomProperties"] = new JObject { ["groupId"] = "com.fasterxml.jackson.core", ["artifactId"] = "jackson-databind" } },
                    "Apache-2.0"))
        }.ToString());
    }

    [Fact]
    public async Task ProjectFilesAndGivenImages_AreResolvedThroughSyft()
    {
        using var container = BuildContainer(SyftStub);
        var filesExtractor = container.Resolve<IFilesExtractor>();
        var excludes = new List<System.Text.RegularExpressions.Regex>();

        var response = await container.Resolve<IImageSourceCodeResolver>().ExtractImagesAndResolvePackages(new SourceCodeScanModel
        {
            ScanId = Guid.NewGuid(),
            TenantId = "tenant",
            ProjectFolderPath = _project,
            Images = new List<string> { "redis:7" },
            InputFilesToScan = new InputFilesToScan
            {
                AnalyzedDockerfiles = filesExtractor.ExtractDockerfilesPaths(_project),
                AnalyzedSettingsFiles = filesExtractor.ExtractDockerfilesEnvPaths(_project),
                AnalyzeDockerComposeFiles = filesExtractor.ExtractDockerComposeFilesPaths(_project, excludes),
                AnalyzeHelmFiles = filesExtractor.ExtractHelmTemplateFilePaths(_project, excludes)
            }
        });

        Assert.True(response.IsValid, response.Error);
        // Keys join name and tag with a colon, so a duplicate image would make ToDictionary throw.
        var images = response.Result.ContainerImages.ToDictionary(i => i.ImageName + ":" + i.ImageTag);
        // Alpine and python come from Dockerfiles, nginx and postgres from compose, the chart
        // image from Helm and redis from Images. Ordinal sorting fixes the order.
        Assert.Equal(new[] { "alpine:3.19", "ghcr.io/acme/api:2.0.1", "nginx:1.25", "postgres:16", "python:3.12-slim", "redis:7" },
            images.Keys.OrderBy(k => k, StringComparer.Ordinal));

        var alpine = Assert.Single(images["alpine:3.19"].ImageLocations);
        // Locations are relative to the project folder, built with Path.Combine so the separator
        // matches the platform.
        Assert.Equal((Path.Combine("app", "Dockerfile"), ImageOrigin.Dockerfile), (alpine.Path, alpine.Origin));
        Assert.Equal(ImageOrigin.DockerCompose, Assert.Single(images["nginx:1.25"].ImageLocations).Origin);
        var api = Assert.Single(images["ghcr.io/acme/api:2.0.1"].ImageLocations);
        Assert.Equal((Path.Combine("charts", "api", "templates", "deployment.yaml"), ImageOrigin.HelmChart), (api.Path, api.Origin));
        Assert.Equal(ImageOrigin.UserInput, Assert.Single(images["redis:7"].ImageLocations).Origin);

        // Distribution joins the syft distro id and versionID, here alpine and 3.19.1.
        Assert.Equal("alpine:3.19.1", images["alpine:3.19"].Distribution);
        Assert.Equal("Failed", images["postgres:16"].Status);
        // musl and busybox from alpine, libssl3 from nginx and the jar from the chart image.
        Assert.Equal(4, response.Result.ContainerPackages.Count);
        var ssl = response.Result.ContainerPackages.Single(p => p.Name == "libssl3");
        // SourceName and SourceVersion come from the deb metadata's source fields, and ImageId
        // from source.metadata.imageID.
        Assert.Equal(("openssl", "3.0.11-1", "sha256:nginx", "debian:12"), (ssl.SourceName, ssl.SourceVersion, ssl.ImageId, ssl.Distribution));
        // A java-archive package is named groupId:artifactId from its pomProperties.
        Assert.Contains(response.Result.ContainerPackages, p => p.Name == "com.fasterxml.jackson.core:jackson-databind" && p.ImageId == "sha256:api");
        Assert.Equal(new[] { "MIT" }, response.Result.ContainerPackages.Single(p => p.Name == "musl").Licenses);

        // Each image is read once, with the command the resolver runs.
        var calls = File.ReadAllLines(Path.Combine(_syftImages, "calls.log"));
        Assert.Contains("nginx:1.25 -o json -q", calls);
        // Six calls, one per image, including the images with no syft document.
        Assert.Equal(6, calls.Count(c => c.EndsWith(" -o json -q")));
    }

    [Fact]
    public async Task ImagesAlone_AreResolved()
    {
        using var container = BuildContainer(SyftStub);
        var response = await container.Resolve<IImageSourceCodeResolver>().ExtractImagesAndResolvePackages(new SourceCodeScanModel
        {
            ProjectFolderPath = _project,
            Images = new List<string> { "nginx:1.25" },
            InputFilesToScan = new InputFilesToScan
            {
                AnalyzedDockerfiles = new List<string>(), AnalyzedSettingsFiles = new List<string>(),
                AnalyzeDockerComposeFiles = new List<string>(), AnalyzeHelmFiles = new List<string>()
            }
        });

        Assert.True(response.IsValid, response.Error);
        Assert.Equal("nginx", Assert.Single(response.Result.ContainerImages).ImageName);
        Assert.Equal("libssl3", Assert.Single(response.Result.ContainerPackages).Name);
    }

    [Fact]
    public async Task WithoutSyft_TheScanIsSkipped()
    {
        // SyftExecutablePath points at a file that does not exist.
        using var container = BuildContainer(Path.Combine(_syftImages, "no-such-syft"));
        var response = await container.Resolve<IImageSourceCodeResolver>().ExtractImagesAndResolvePackages(new SourceCodeScanModel
        {
            ProjectFolderPath = _project,
            Images = new List<string> { "nginx:1.25" },
            InputFilesToScan = new InputFilesToScan()
        });

        // The response stays valid but holds no images or packages, even for the image given
        // directly.
        Assert.True(response.IsValid, response.Error);
        Assert.Empty(response.Result.ContainerImages);
        Assert.Empty(response.Result.ContainerPackages);
    }

    public void Dispose()
    {
        Directory.Delete(_project, true);
        Directory.Delete(_syftImages, true);
    }

    /// <summary>
    /// The configuration is read from the environment when the container is registered.
    /// </summary>
    private IContainer BuildContainer(string syftPath)
    {
        // Environment variables are process-wide and read when the container is registered. The
        // lock keeps another test of this class from changing them between setting and Build.
        lock (typeof(ContainerImageResolutionTests))
        {
            Environment.SetEnvironmentVariable("SyftExecutablePath", syftPath);
            // The syft script reads images.json from this folder and writes calls.log to it.
            Environment.SetEnvironmentVariable("SYFT_STUB_IMAGES_DIR", _syftImages);
            var builder = new ContainerBuilder();
            builder.RegisterExtendedLoggerModule();
            builder.RegisterImageResolver(false);
            return builder.Build();
        }
    }

    /// <summary>
    /// Builds the JSON shape of a syft document: artifacts, a source whose metadata carries
    /// imageID, and a distro id with versionID.
    /// </summary>
    private static JObject SyftDocument(string imageId, string distroId, string distroVersion, params JObject[] artifacts) => new()
    {
        ["artifacts"] = new JArray(artifacts),
        ["source"] = new JObject { ["id"] = "source-" + imageId, ["type"] = "image", ["metadata"] = new JObject { ["imageID"] = imageId } },
        ["distro"] = new JObject { ["id"] = distroId, ["versionID"] = distroVersion }
    };

    /// <summary>
    /// Each artifact gets a random id, one license and one location at /lib/ plus its name.
    /// Metadata may be null, as busybox's is.
    /// </summary>
    private static JObject Artifact(string name, string version, string type, JObject metadata, string license) => new()
    {
        ["id"] = Guid.NewGuid().ToString("N"),
        ["name"] = name,
        ["version"] = version,
        ["type"] = type,
        ["licenses"] = new JArray(new JObject { ["value"] = license }),
        ["locations"] = new JArray(new JObject { ["path"] = "/lib/" + name, ["layerID"] = "sha256:layer" }),
        ["metadata"] = metadata
    };
}
