/*
 * Applies the shared template flow with the embedded common template and the base variable
 * pairing.
 */
using System.IO.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Gradle.Fallback.Parser;
using Peldera.SourceResolver.Infrastructure.EmbeddedResources;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;

namespace Peldera.SourceResolver.Gradle.Fallback.Templates;

public sealed class CommonTemplate : AbstractTemplate
{
    public CommonTemplate(IGradleParserService parserService, IDependenciesCleaner dependenciesCleaner, IFileSystem fileSystem, ICancellationTokenProvider cancellationTokenProvider, IExtendedLogger logger) : base(parserService, dependenciesCleaner, fileSystem, cancellationTokenProvider, logger)
    {
    }

    /// <summary>
    /// Reads the whole embedded "Resources.CommonTemplate.gradle" resource on every call; nothing
    /// is cached between scripts.
    /// </summary>
    protected override async Task<string> ReadFallbackTemplate()
    {
        await using var templateStream = new EmbeddedResourceKey<NamespaceProvider>("Resources.CommonTemplate.gradle").OpenResourceStream();
        using var reader = new StreamReader(templateStream);
        return await reader.ReadToEndAsync();
    }
}
