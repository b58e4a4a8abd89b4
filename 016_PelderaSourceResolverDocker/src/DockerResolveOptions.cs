/*
 * Carries Docker resolution input in one of two modes: explicit image names, or Dockerfiles
 * together with their build-argument settings files. Each constructor leaves the other mode's
 * properties null. Both constructors tag the options with the DOCKER dependency type and name
 * DockerDependencyResolver as the resolver.
 */
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.Docker;

public sealed class DockerResolveOptions : ResolveOptions
{
    public IEnumerable<string> ContainerImages { get; }

    public IEnumerable<string> ContainerFiles { get; }

    public IEnumerable<string> SettingsFiles { get; }

    public DockerResolveOptions(IEnumerable<string> containerImages) : base(DependencyType.DOCKER, nameof(DockerDependencyResolver))
    {
        ContainerImages = containerImages;
    }

    public DockerResolveOptions(IEnumerable<string> containerFiles, IEnumerable<string> settingsFiles) : base(DependencyType.DOCKER, nameof(DockerDependencyResolver))
    {
        ContainerFiles = containerFiles;
        SettingsFiles = settingsFiles;
    }
}
