/*
 * Tests the Carthage resolver at three levels: single Cartfile lines parsed by PackageFactory,
 * whole projects resolved in process through ResolverHost over git repositories on disk, and the
 * offline program run with GithubApiUrl aimed at a local GitHub API process. The constructor
 * starts that process over the github and files folders under a per-test root, and Dispose stops
 * it. The tests fill those folders afterwards, with Repository building each git repository and
 * Write adding the binary spec, before anything is resolved.
 */
using Peldera.SourceResolver.Carthage;
using Peldera.SourceResolver.Carthage.DTO.Enum;
using Peldera.SourceResolver.Carthage.PackageDownloader;
using Peldera.SourceResolver.PackageManagersDomain;
using Security.Tests.Resolvers.Shared;
using Xunit;
using static Security.Tests.ProgramRunner;
using static Security.Tests.Resolvers.OfflineRun;

namespace Security.Tests.Resolvers.Carthage;

/// <summary>
/// Carthage (009), resolved in process: the Cartfile parser, each dependency's own Cartfile read
/// through the GitHub API (the stand-in GitHubApi.dll on a local port, named by GithubApiUrl), git
/// clones of local repositories, binary specs over HTTP and the distributed cache.
/// </summary>
public sealed class CarthageResolverTests : IDisposable
{
    private readonly string _root = ProgramRunner.NewFolder();
    private readonly StandInProcess _api;
    private readonly string _apiUrl;

    public CarthageResolverTests()
    {
        _api = new StandInProcess("GitHubApi.dll", "--Repos", Path.Combine(_root, "github"), "--Files", Path.Combine(_root, "files"));
        _apiUrl = _api.Url;
    }

    public void Dispose() => _api.Dispose();

    /// <summary>A git repository on branch main with an optional Cartfile, one commit and the given tags.</summary>
    private static string Repository(string folder, string? cartfile, params string[] tags)
    {
        Directory.CreateDirectory(folder);
        // The branch is named main so that Cartfile entries can refer to it by that name.
        Git(folder, "init", "-q", "-b", "main");
        // Without a Cartfile, a README is written so the commit has a file to record.
        File.WriteAllText(Path.Combine(folder, cartfile == null ? "README" : "Cartfile"), cartfile ?? "readme\n");
        Git(folder, "add", "-A");
        Git(folder, "-c", "user.name=t", "-c", "user.email=t@t", "commit", "-q", "-m", "init");
        foreach (var tag in tags)
        {
            Git(folder, "tag", tag);
        }

        return folder;
    }

    [Fact]
    public void CartfileLines_GiveOriginUrlAndConstraint()
    {
        // Url keeps the quotes from the line, as the expected value shows, and ~> maps to
        // CompatibleWith.
        var github = PackageFactory.LoadPackage(PackageOrigin.Regular, "github \"acme/liba\" ~> 1.0");
        Assert.Equal((PackageRepositoryType.Github, "\"acme/liba\"", PackageVersionConstraint.CompatibleWith),
            (github.RepositoryType, github.Url, github.VersionConstraint.Kind()));
        Assert.Equal(PackageVersionConstraint.GitReference,
            PackageFactory.LoadPackage(PackageOrigin.Regular, "git \"https://example.org/x.git\" \"develop\"").VersionConstraint.Kind());
        var binary = PackageFactory.LoadPackage(PackageOrigin.Private, "binary \"https://example.org/x.json\" == 1.2.0");
        Assert.Equal((PackageRepositoryType.Binary, PackageVersionConstraint.Exactly, PackageOrigin.Private),
            (binary.RepositoryType, binary.VersionConstraint.Kind(), binary.Origin));
        Assert.Equal(PackageVersionConstraint.AtLeast, PackageFactory.LoadPackage(PackageOrigin.Regular, "github \"a/b\" >= 2.1").VersionConstraint.Kind());
        // A line with no constraint accepts any version.
        Assert.Equal(PackageVersionConstraint.Any, PackageFactory.LoadPackage(PackageOrigin.Regular, "github \"a/b\"").VersionConstraint.Kind());
        // An origin Carthage does not know is kept as Unknown.
        Assert.Equal(PackageRepositoryType.Unknown, PackageFactory.LoadPackage(PackageOrigin.Regular, "svn \"https://example.org/svn/x\" ~> 1.0").RepositoryType);
    }

    [Fact]
    public async Task GitAndUnknownOrigins_ResolveWithoutGitHub()
    {
        // The child is tagged v1.0.0 and the parent pins it with == 1.0.0, so a tag's leading v
        // has to match the bare version.
        var gitDependency = Repository(Path.Combine(_root, "git", "child"), null, "v1.0.0");
        var parent = Repository(Path.Combine(_root, "git", "parent"), $"git \"file://{gitDependency}\" == 1.0.0\n");
        var project = Path.Combine(_root, "project");
        // The svn origin is kept as a direct dependency with no children, and the comment line
        // yields no entry.
        Write(project, "Cartfile", $"git \"file://{parent}\" \"main\"\nsvn \"https://example.org/svn/thing\" ~> 1.0\n# a comment\n");
        // The pinned Cartfile points at no existing repository, so only the Cartfile.resolved
        // beside it can supply the entry.
        Write(project, "pinned/Cartfile", "git \"file:///nowhere\" \"main\"\n");
        Write(project, "pinned/Cartfile.resolved", $"git \"file://{gitDependency}\" \"v1.0.0\"\n");
        using var host = new ResolverHost();
        host.SetContexts(project);

        var results = (await host.Resolve<CarthageResolveOptionsAnalyzer>(project)).ToDictionary(r => r.PackageManagerFile);

        var cartfile = results["Cartfile"];
        Assert.Equal((DependencyResolverStatus.FullResults, ResolvingModuleType.Carthage), (cartfile.DependencyResolverStatus, cartfile.ResolvingModuleType));
        var deps = ResolverHost.ByName(cartfile);
        // Ordinal order keeps the expected sequence free of culture rules.
        Assert.Equal([$"file://{gitDependency}", $"file://{parent}", "https://example.org/svn/thing"], deps.Keys.Order(StringComparer.Ordinal));
        // A git dependency on a branch takes the branch name as its version.
        Assert.Equal("main", deps[$"file://{parent}"].Id.Version);
        Assert.Equal($"file://{gitDependency}", deps[$"file://{parent}"].Children.Single().Name);
        Assert.False(deps[$"file://{gitDependency}"].IsDirect);
        Assert.True(deps["https://example.org/svn/thing"].IsDirect);
        Assert.Empty(deps["https://example.org/svn/thing"].Children);
        // With Cartfile.resolved beside it the Cartfile is left to the resolved file's entry.
        Assert.Equal(DependencyResolverStatus.FileNotFound, results["pinned/Cartfile"].DependencyResolverStatus);
        var pinned = ResolverHost.ByName(results["pinned/Cartfile.resolved"]);
        Assert.Equal("v1.0.0", Assert.Single(pinned).Value.Id.Version);
    }

    /// <summary>`offline -s DIR` with GithubApiUrl pointing at the stand-in.</summary>
    [Fact]
    public void Program_ResolvesCartfilesThroughTheGitHubApi()
    {
        var github = Path.Combine(_root, "github");
        // A bare major version constrains as "~> 2.0" does.
        Repository(Path.Combine(github, "acme", "liba"), "github \"acme/libc\" ~> 2\n", "v1.0.0");
        Repository(Path.Combine(github, "acme", "libb"), null, "v3.1.0");
        // libc has only the v2.3.1 tag, which satisfies liba's ~> 2.
        Repository(Path.Combine(github, "acme", "libc"), null, "v2.3.1");
        // The git repository has no tags and is used at main; its Cartfile asks for libb with no
        // constraint.
        var gitDependency = Repository(Path.Combine(_root, "git", "gitdep"), "github \"acme/libb\"\n");
        // The binary spec maps each version to the URL of its archive, and the project's == 1.2.0
        // picks the second entry.
        Write(_root, "files/Bin.json", $"{{\"1.0.0\":\"{_apiUrl}/files/Bin-1.0.0.zip\",\"1.2.0\":\"{_apiUrl}/files/Bin-1.2.0.zip\"}}");
        var project = Path.Combine(_root, "project");
        Write(project, "Cartfile", $"""
            github "acme/liba" ~> 1.0
            github "acme/libb" == 3.1.0
            git "file://{gitDependency}" "main"
            binary "{_apiUrl}/files/Bin.json" == 1.2.0
            svn "https://example.org/svn/thing" ~> 1.0
            """);
        // Cartfile.private is reported as its own manifest, with its entries marked as
        // development.
        Write(project, "Cartfile.private", "github \"acme/libc\" >= 2.0\n");

        var run = Offline(project, new Dictionary<string, string> { ["GithubApiUrl"] = _apiUrl });

        var cartfile = run.Manifest("Cartfile");
        // The program's output serves as the failure message, so a broken run shows why.
        Assert.True(Status(cartfile) == "FullResults", run.Output);
        Assert.Equal("Carthage", (string)cartfile["ResolvingModuleType"]!);
        var deps = Dependencies(cartfile);
        // Keys are name@version: GitHub packages as owner:repo with their tag, the binary by its
        // archive URL with the spec version, and svn with the version taken from its constraint.
        Assert.Equal(["acme:liba@v1.0.0", "acme:libb@v3.1.0", "acme:libc@v2.3.1", $"file://{gitDependency}@main",
            $"{_apiUrl}/files/Bin-1.2.0.zip@1.2.0", "https://example.org/svn/thing@1.0"], deps.Keys.Order(StringComparer.Ordinal));
        Assert.True((bool)deps["acme:liba@v1.0.0"]["IsDirect"]!);
        Assert.False((bool)deps["acme:liba@v1.0.0"]["IsDevelopment"]!);
        Assert.Equal(["acme:libc@v2.3.1"], Children(deps["acme:liba@v1.0.0"]));
        Assert.False((bool)deps["acme:libc@v2.3.1"]["IsDirect"]!);
        // The git repository's own Cartfile names a GitHub package already in the tree.
        Assert.Equal(["acme:libb@v3.1.0"], Children(deps[$"file://{gitDependency}@main"]));

        var privateCartfile = run.Manifest("Cartfile.private");
        Assert.Equal("FullResults", Status(privateCartfile));
        var development = Assert.Single(Dependencies(privateCartfile));
        Assert.Equal("acme:libc@v2.3.1", development.Key);
        Assert.True((bool)development.Value["IsDevelopment"]!);
    }
}
