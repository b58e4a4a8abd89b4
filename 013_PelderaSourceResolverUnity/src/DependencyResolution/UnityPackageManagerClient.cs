/*
 * Reads Unity's JSON package files through the injected file-system abstraction and
 * System.Text.Json. Each call combines the base directory with the given path, opens and disposes
 * its own stream, and keeps no state between calls. Manifest and bundled package reads fall back
 * to an empty map; the lock read does not check for the file first.
 */
using System.IO.Abstractions;
using System.Text.Json;
using Peldera.SourceResolver.Unity.DependencyResolution.Models;
using Peldera.SourceResolver.Unity.DependencyResolution.Models.LockFile;

namespace Peldera.SourceResolver.Unity.DependencyResolution;

public sealed class UnityPackageManagerClient : IUnityPackageManagerClient
{
    private readonly IFileSystem _fileSystem;

    public UnityPackageManagerClient(IFileSystem fileSystem)
    {
        _fileSystem = fileSystem;
    }

    public Task<IDictionary<string, string>> Resolve(string baseDirectory, string relativeFilePath)
    {
        return ResolveManifest(baseDirectory, relativeFilePath);
    }

    /// <summary>
    /// The second argument is used as a path relative to baseDirectory, such as a bundled
    /// package.json path from the options. An empty map is returned when the file is missing, the
    /// JSON is the literal null, or its dependencies property is null.
    /// </summary>
    public async Task<IDictionary<string, string>> ResolveTransitive(string baseDirectory, string relativeFileName)
    {
        var result = new Dictionary<string, string>();
        var pathToFile = _fileSystem.Path.Combine(baseDirectory, relativeFileName);
        if (!_fileSystem.File.Exists(pathToFile))
        {
            return result;
        }

        // Malformed JSON makes DeserializeAsync throw a JsonException, which reaches the caller
        // after the stream is disposed.
        await using var content = _fileSystem.File.OpenRead(pathToFile);
        var model = await JsonSerializer.DeserializeAsync<PackageModel>(content);

        return model?.Dependencies ?? result;
    }

    private async Task<IDictionary<string, string>> ResolveManifest(string baseDirectory, string relativeFilePath)
    {
        var pathToFile = _fileSystem.Path.Combine(baseDirectory, relativeFilePath);
        IDictionary<string, string> packages = new Dictionary<string, string>();
        
        if (!_fileSystem.File.Exists(pathToFile))
        {
            return packages;
        }

        await using var fileReader = _fileSystem.File.OpenRead(pathToFile);
        var unityPackage = await JsonSerializer.DeserializeAsync<UnityDependencies>(fileReader);

        return unityPackage?.Dependencies ?? packages;
    }

    /// <summary>
    /// Opens the file with no existence check, so a missing file throws. The resolver only takes
    /// this path when the analyzer reported the lock file as existing.
    /// </summary>
    public async Task<IDictionary<string, PackageLockDependencyEntry>> ResolveLock(string baseDirectory, string relativeFilePath)
    {
        var pathToFile = _fileSystem.Path.Combine(baseDirectory, relativeFilePath);
        await using var fileReader = _fileSystem.File.OpenRead(pathToFile);
        
        var lockPackage = await JsonSerializer.DeserializeAsync<PackageLock>(fileReader);

        return lockPackage?.Dependencies ?? new Dictionary<string, PackageLockDependencyEntry>();
    }
}
