/*
 * Opens an embedded resource whose name is scoped by the namespace and assembly of type T.
 */
using System.IO;

namespace Peldera.SourceResolver.Infrastructure.EmbeddedResources;

public sealed class EmbeddedResourceProvider : IEmbeddedResourceProvider
{
    public Stream GetResourceStream<T>(string resourceName)
    {
        return new EmbeddedResourceKey<T>(resourceName).OpenResourceStream();
    }
}
