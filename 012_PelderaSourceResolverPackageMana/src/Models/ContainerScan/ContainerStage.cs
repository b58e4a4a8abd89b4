/*
 * Describes one stage of a container image: registry, host, image name, tag, optional id, stage
 * name, layer id and distribution. The shorter constructors chain to the JSON constructor and fill
 * a missing name, layer id and distribution with empty strings. Equality compares registry, image
 * name and tag only, so stages that differ in host, id or stage name are equal. The hash combines
 * just name and tag, which stays consistent with that equality. The class also derives a folder
 * path and a lookup key.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace Peldera.SourceResolver.PackageManagersDomain.Models.ContainerScan;

public sealed class ContainerStage : IEquatable<ContainerStage>
{
    public ContainerRegistry ContainerRegistry { get; }
    public string ContainerRegistryHost { get; }
    public string ImageName { get; }
    public string ImageTag { get; }
    public string ImageId { get; }
    public string Name { get; }
    public string LayerId { get; set; }
    public string Distribution { get; set; }

    public ContainerStage()
    {
    }

    public ContainerStage(ContainerRegistry containerRegistry, string containerRegistryHost, string imageName, string imageTag, string imageId = null) : this(containerRegistry, containerRegistryHost, imageName, imageTag, string.Empty, imageId)
    {
    }

    public ContainerStage(ContainerRegistry containerRegistry, string containerRegistryHost, string imageName, string imageTag, string name, string imageId = null) : this(containerRegistry, containerRegistryHost, imageName, imageTag, name, string.Empty, string.Empty, imageId)
    {
    }

    [JsonConstructor]
    public ContainerStage(ContainerRegistry containerRegistry, string containerRegistryHost, string imageName, string imageTag, string name, string layerId, string distribution, string imageId = null)
    {
        ContainerRegistry = containerRegistry;
        ContainerRegistryHost = containerRegistryHost;
        ImageName = imageName;
        ImageTag = imageTag;
        ImageId = imageId;
        Name = name;
        LayerId = layerId;
        Distribution = distribution;
    }

    public bool Equals(ContainerStage? other)
    {
        if (other == null)
        {
            return false;
        }
            
        if (ReferenceEquals(this, other))
        {
            return true;
        }

        return ContainerRegistry == other.ContainerRegistry && ImageName == other.ImageName && ImageTag == other.ImageTag;
    }

    public override bool Equals(object? obj)
    {
        if (obj is null)
        {
            return false;
        }

        if (ReferenceEquals(this, obj))
        {
            return true;
        }
            
        // Requires the exact runtime type before the typed comparison.
        return obj.GetType() == GetType() && Equals((ContainerStage)obj);
    }

    public override int GetHashCode()
    {
        return System.HashCode.Combine(ImageName, ImageTag);
    }
        
    public string GetFolderName()
    {
        // Slashes in the image name become dashes so the image name forms a single folder. For
        // example, "library/nginx" with tag "latest" gives "library-nginx" joined to "latest" with
        // the platform path separator.
        return Path.Combine(ImageName.Replace('/', '-'), ImageTag);
    }

    public string GetKey()
    {
        // The stage name is appended after a dash only when it is non-empty. For example, "nginx",
        // "latest" and name "build" give "nginx@latest-build", and no name gives "nginx@latest".
        return ImageName + "@" + ImageTag + (string.IsNullOrEmpty(Name) ? "" : "-" + Name);
    }
}
