/*
 * Opens embedded manifest resources through extension methods, either by a full resource name in
 * the assembly of a given type, or through a key object whose type supplies both the assembly and
 * the namespace prefix for a short name. Lookups that come back null become an
 * InvalidOperationException naming the resource and assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Peldera.SourceResolver.Infrastructure.EmbeddedResources;

public static class EmbeddedResourceExtensions
{
    public static IEnumerable<string> GetResourceNames(this Type @this)
    {
        var resourcesName = @this.Assembly.GetManifestResourceNames();
        if (resourcesName is null)
            throw new InvalidOperationException($"Cannot extract embedded resources from {@this.Assembly} assembly");

        return resourcesName;
    }

    public static Stream OpenResourceStream(this Type @this, string resourceName)
    {
        var stream = @this.Assembly.GetManifestResourceStream(resourceName);
        if (stream is null)
            throw new InvalidOperationException($"Cannot extract embedded resource {resourceName} from {@this.Assembly} assembly");

        return stream;
    }

    public static Stream OpenResourceStream(this EmbeddedResourceKey @this)
    {
        // This overload scopes the name by the namespace of the type, so a key of "a.json" for a
        // type in namespace N looks up "N.a.json".
        var stream = @this.ResourceAssembly.GetManifestResourceStream(@this.ResourceNamespaceType, @this.ResourceName);
        if (stream is null)
            throw new InvalidOperationException($"Cannot extract embedded resource {@this.ResourceName} from {@this.ResourceAssembly} assembly");

        return stream;
    }
}

public class EmbeddedResourceKey
{
    public string ResourceName { get; }
    public Type ResourceNamespaceType { get; }
    public Assembly ResourceAssembly => ResourceNamespaceType.Assembly;

    protected EmbeddedResourceKey(string resourceName, Type resourceNamespaceType)
    {
        ResourceName = resourceName;
        ResourceNamespaceType = resourceNamespaceType;
    }
}

/// <summary>
/// Takes the namespace type from the type argument, so the protected base constructor is reached
/// only through this form.
/// </summary>
public sealed class EmbeddedResourceKey<TNamespaceProvider> : EmbeddedResourceKey
{
    public EmbeddedResourceKey(string resourceName) : base(resourceName, typeof(TNamespaceProvider))
    {
    }
}
