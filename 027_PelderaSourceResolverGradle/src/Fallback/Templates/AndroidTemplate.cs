/*
 * Applies the shared template flow with the embedded Android template, and pairs variables with
 * only whitespace trimmed.
 */
using System.IO.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Gradle.Fallback.Parser;
using Peldera.SourceResolver.Infrastructure.EmbeddedResources;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;

namespace Peldera.SourceResolver.Gradle.Fallback.Templates;

public sealed class AndroidTemplate : AbstractTemplate
{
    public AndroidTemplate(IGradleParserService parserService, IDependenciesCleaner dependenciesCleaner, IFileSystem fileSystem, ICancellationTokenProvider cancellationTokenProvider, IExtendedLogger logger) : base(parserService, dependenciesCleaner, fileSystem, cancellationTokenProvider, logger)
    {
    }

    /// <summary>
    /// Opens the embedded "Resources.AndroidTemplate.gradle" stream on every call and reads it to
    /// the end; the stream and reader are disposed once the text is returned.
    /// </summary>
    protected override async Task<string> ReadFallbackTemplate()
    {
        await using var templateStream = new EmbeddedResourceKey<NamespaceProvider>("Resources.AndroidTemplate.gradle").OpenResourceStream();
        using var reader = new StreamReader(templateStream);
        return await reader.ReadToEndAsync();
    }

    /// <summary>
    /// Unlike the base pairing, only whitespace is trimmed: a "def " stays in the key and quotes
    /// stay in the value. So `def v = "1.0"` yields key "def v" and value "\"1.0\"". Lines without
    /// exactly one '=' are skipped, and the first definition of a name wins.
    /// </summary>
    protected override Dictionary<string, string> GenerateVariablesPairs(IEnumerable<string> extVars,
        IEnumerable<string> defVars)
    {
        var variablesKeyPair = new Dictionary<string, string>();
        var allVars = new List<string>();
        allVars.AddRange(extVars);
        allVars.AddRange(defVars);
        foreach (var variable in allVars)
        {
            var keyValuePair = variable.Split('=');
            if (keyValuePair.Length == 2)
            {
                variablesKeyPair.TryAdd(keyValuePair[0].Trim(), keyValuePair[1].Trim());
            }
        }

        return variablesKeyPair;
    }
}
