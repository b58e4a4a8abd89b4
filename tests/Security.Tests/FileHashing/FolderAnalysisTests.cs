/*
 * Scans a temp folder with the folder analyzer and checks the metadata of each file. Scan builds a
 * fresh Autofac container on every call, with an empty permissions manager and zip extraction to
 * the given depth. It sets the project context on the same root and returns the files keyed by
 * relative path. The tests check the size and SHA-1 of every file, the JavaScript fingerprint that
 * ignores comments and whitespace, and whether a script inside a zip is reached.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using Autofac;
using Peldera.Infra;
using Peldera.SourceResolver.FolderAnalysis;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.PermissionsManagement;
using Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.Infrastructure.ScanMetadata.Fingerprints;
using Xunit;

namespace Security.Tests.FileHashing;

/// <summary>
/// A folder scan through FolderAnalysisRegistrar (024) and FolderAnalyzer: SHA-1 of every file, the
/// comment- and whitespace-free SHA-1 of .js files, and zip extraction up to --extract-depth.
/// </summary>
public sealed class FolderAnalysisTests : IDisposable
{
    /// <summary>
    /// Written as a.js and into the zip. b.js is the same code without comments and with other line
    /// breaks.
    /// </summary>
    private const string Script = "// say hello\nfunction hello(name) { /* greet */ return 'hi ' + name; }\n";
    private readonly string _root = Directory.CreateTempSubdirectory("h006-").FullName;

    public void Dispose() => Directory.Delete(_root, true);

    private async Task<Dictionary<string, FileMetadata>> Scan(int extractDepth)
    {
        var builder = new ContainerBuilder();
        builder.RegisterModule<InfrastructureRegistrar>();
        builder.RegisterModule<FolderAnalysisRegistrar>();
        builder.RegisterConfiguration<ISourceResolverConfiguration>();
        builder.RegisterType<EmptyPermissionsManager>().As<IPermissionsManager>();
        using var container = builder.Build();

        var scanArguments = new ScanArguments { ExtractArchives = ["zip"], ExtractDepth = extractDepth };
        container.Resolve<IScanArgumentsProvider>().SetScanArguments(scanArguments);
        // Scan arguments are set before the project context, which is built from the same
        // arguments.
        container.Resolve<IProjectContextProvider>().SetProjectContext(new ProjectContext(_root, _root, scanArguments, null));

        var files = await container.Resolve<IFolderAnalyzer>().CollectFileMetadata(new FolderAnalyzerParameters());
        // Backslashes become forward slashes so the keys match on any platform.
        return files.ToDictionary(f => f.RelativePath.Replace('\\', '/'));
    }

    private static string Fingerprint(FileMetadata file, FingerprintType type) =>
        file.Fingerprints.SingleOrDefault(f => f.Type == type)?.Value;

    [Fact]
    public async Task ListsSha1OfEachFileAndCommentlessSha1OfScripts()
    {
        File.WriteAllText(Path.Combine(_root, "notes.txt"), "plain text\n");
        File.WriteAllText(Path.Combine(_root, "a.js"), Script);
        File.WriteAllText(Path.Combine(_root, "b.js"), "function hello(name) {\n  return 'hi ' + name;\n}\n");

        var files = await Scan(extractDepth: 1);

        Assert.Equal(["a.js", "b.js", "notes.txt"], files.Keys.Order());
        foreach (var (name, file) in files)
        {
            Assert.Equal(new FileInfo(Path.Combine(_root, name)).Length, file.Size);
            // Lowercase hex of SHA-1 over the file's raw bytes, compared with the Sha1
            // fingerprint.
            Assert.Equal(Convert.ToHexStringLower(SHA1.HashData(File.ReadAllBytes(Path.Combine(_root, name)))), Fingerprint(file, FingerprintType.Sha1));
        }

        Assert.Null(Fingerprint(files["notes.txt"], FingerprintType.JavascriptSha1));
        Assert.NotNull(Fingerprint(files["a.js"], FingerprintType.JavascriptSha1));
        // a.js and b.js differ only in comments and whitespace, so their JavaScript fingerprints
        // must be equal.
        Assert.Equal(Fingerprint(files["b.js"], FingerprintType.JavascriptSha1), Fingerprint(files["a.js"], FingerprintType.JavascriptSha1));
    }

    [Theory]
    [InlineData(0, false)]
    [InlineData(1, true)]
    public async Task ScriptInsideZipIsFingerprintedFromDepthOne(int extractDepth, bool extracted)
    {
        using (var zip = ZipFile.Open(Path.Combine(_root, "lib.zip"), ZipArchiveMode.Create))
        using (var writer = new StreamWriter(zip.CreateEntry("js/inner.js").Open()))
            writer.Write(Script);

        var files = await Scan(extractDepth);

        // At depth 1 the zip's contents appear under a folder named after the archive without its
        // extension, as lib/js/inner.js. At depth 0 they do not appear.
        Assert.Equal(extracted, files.TryGetValue("lib/js/inner.js", out var inner));
        // The zip file itself is hashed at either depth.
        Assert.NotNull(Fingerprint(files["lib.zip"], FingerprintType.Sha1));
        if (extracted)
            Assert.NotNull(Fingerprint(inner, FingerprintType.JavascriptSha1));
    }
}
