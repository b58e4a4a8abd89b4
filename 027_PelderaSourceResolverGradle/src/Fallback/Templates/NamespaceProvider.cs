/*
 * Serves only as the embedded resource keys' type argument; the private constructor blocks
 * instances.
 */
namespace Peldera.SourceResolver.Gradle.Fallback.Templates;

public sealed class NamespaceProvider
{
    private NamespaceProvider()
    {
    }
}
