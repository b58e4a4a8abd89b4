/*
 * Exercises NuGet resolution through the resolver host, with a scripted command executor in place
 * of a real `dotnet`. For project files, the restore command gets a canned answer, and a hook
 * writes a known lock file to the path that command names, so the lock-file parser reads fixed
 * JSON. packages.config files are parsed as XML without running any command, and a malformed one
 * fails only its own manifest. The framework-list test reads the embedded data through
 * IFrameworkDependenciesProvider. The last test runs the real program offline with the installed
 * SDK and reads the JSON result for each manifest.
 */
using System.Text.RegularExpressions;
using Peldera.SourceResolver.Nuget;
using Peldera.SourceResolver.Nuget.Replacements;
using Peldera.SourceResolver.Nuget.TargetFramework;
using Peldera.SourceResolver.PackageManagersDomain;
using Security.Tests.Resolvers.Shared;
using Xunit;
using static Security.Tests.ProgramRunner;
using static Security.Tests.Resolvers.OfflineRun;

namespace Security.Tests.Resolvers.Nuget;

/// <summary>
/// NuGet (010): project files through `dotnet restore --use-lock-file` and the lock-file parser,
/// packages.config by XML, and the embedded framework lists.
/// </summary>
public sealed class NugetResolverTests : FakeExecutorResolverTests
{
    /// <summary>
    /// Polly and Polly.Core appear under both frameworks, so the parser has to merge them into one
    /// entry carrying both frameworks. The "lib" entry of type Project has no resolved version and
    /// is expected to be left out of the package list. System.Text.Json is listed under net6.0
    /// only.
    /// </summary>
    private const string LockFile = """
        { "version": 1, "dependencies": {
          "net6.0": {
            "Polly": { "type": "Direct", "requested": "[8.4.0, )", "resolved": "8.4.0", "dependencies": { "Polly.Core": "8.4.0" } },
            "Polly.Core": { "type": "Transitive", "resolved": "8.4.0" },
            "System.Text.Json": { "type": "Direct", "requested": "[4.7.2, )", "resolved": "4.7.2" },
            "lib": { "type": "Project" } },
          "netstandard2.0": {
            "Polly": { "type": "Direct", "resolved": "8.4.0", "dependencies": { "Polly.Core": "8.4.0" } },
            "Polly.Core": { "type": "Transitive", "resolved": "8.4.0" } } } }
        """;

    /// <summary>The restore stand-in writes the lock file where the command says.</summary>
    private void RestoreWrites(string projectFolder, string lockFile) => _executor.OnCommand = request =>
    {
        // The capture stops at the first whitespace. It is then combined under
        // _folder/projectFolder, so a relative path lands in the project folder, and an absolute
        // path is used as it stands because Path.Combine keeps a rooted second argument.
        var match = Regex.Match(request.Command, @"--lock-file-path (\S+)");
        // Commands that do not name a lock-file path write nothing, so only the restore leaves a
        // file behind.
        if (match.Success)
        {
            File.WriteAllText(Path.Combine(_folder, projectFolder, match.Groups[1].Value), lockFile);
        }
    };

    [Fact]
    public async Task LockFile_GivesDirectAndTransitivePackagesPerFramework()
    {
        // Private.Lib is referenced here but is missing from LockFile. This is what makes it come
        // out as possibly private.
        Write(_folder, "app/app.csproj", """
            <Project Sdk="Microsoft.NET.Sdk"><ItemGroup>
              <PackageReference Include="Polly" Version="8.4.0" /><PackageReference Include="Private.Lib" Version="1.0.0" />
            </ItemGroup></Project>
            """);
        _executor.Answer("restore", "Restored app.csproj");
        // The hook is registered in addition to the canned restore answer. Without it no lock file
        // would exist and the resolver could not read any packages.
        RestoreWrites("app", LockFile);

        _host.SetContexts(_folder);
        var result = Assert.Single(await _host.Resolve<NugetResolveOptionsAnalyzer>(_folder));

        Assert.Equal(("app/app.csproj", ResolvingModuleType.Nuget), (result.PackageManagerFile, result.ResolvingModuleType));
        // On failure, the assertion message includes the resolver's message and every command that
        // was run.
        Assert.True(result.DependencyResolverStatus == DependencyResolverStatus.FullResults, result.Message + string.Join("\n", _executor.Commands));
        // Restore must be called with --use-lock-file, and the command must end with the project
        // path relative to the scanned folder.
        Assert.Contains(_executor.Commands, c => c.StartsWith("dotnet restore") && c.Contains("--use-lock-file") && c.EndsWith("app/app.csproj"));
        var deps = ResolverHost.ByName(result);
        // The expected keys omit "lib", the Project entry, and include Private.Lib, which comes
        // only from the csproj.
        Assert.Equal(["Polly", "Polly.Core", "Private.Lib", "System.Text.Json"], deps.Keys.Order());
        Assert.True(deps["Polly"].IsDirect);
        Assert.False(deps["Polly.Core"].IsDirect);
        // Polly's single child and its version come from the "dependencies" map of its lock-file
        // entry.
        Assert.Equal(("Polly.Core", "8.4.0"), (deps["Polly"].Children.Single().Name, deps["Polly"].Children.Single().Version));
        // One entry for both frameworks.
        Assert.Equal(["Net60", "NetStandard20"], deps["Polly"].TargetFrameworks.Order());
        // A referenced package the restore did not return is reported as possibly private.
        Assert.True(deps["Private.Lib"].PotentialPrivate);
        Assert.False(deps["Polly"].PotentialPrivate);
    }

    [Fact]
    public async Task FailedRestore_GivesFailedToResolveWithTheMessage()
    {
        // The project file is truncated XML. The answer below gives the restore a non-zero exit
        // code and MSBuild-style error text.
        Write(_folder, "bad.csproj", "<Project><PropertyGroup>");
        _executor.Answer("restore", "bad.csproj(1,1): error MSB4025: The project file could not be loaded.", exitCode: 1);

        _host.SetContexts(_folder);
        var result = Assert.Single(await _host.Resolve<NugetResolveOptionsAnalyzer>(_folder));

        Assert.Equal(DependencyResolverStatus.FailedToResolve, result.DependencyResolverStatus);
        // The expected message names the lock-file step, not the MSBuild error text.
        Assert.True(result.Message.Contains("Failed to create package lock file"), result.Message + string.Join("\n", _executor.Commands));
    }

    [Fact]
    public async Task PackagesConfig_GivesDirectPackagesWithDevelopmentFlags()
    {
        // Newtonsoft.Json is listed once per framework and should collapse into one dependency
        // holding both frameworks. The developmentDependency attribute sets IsDevelopment.
        Write(_folder, "legacy/packages.config", """
            <?xml version="1.0" encoding="utf-8"?>
            <packages>
              <package id="Newtonsoft.Json" version="12.0.3" targetFramework="net472" />
              <package id="Newtonsoft.Json" version="12.0.3" targetFramework="net48" />
              <package id="xunit" version="2.4.1" targetFramework="net472" developmentDependency="true" />
            </packages>
            """);
        // This file breaks off mid-attribute. It should yield FailedToResolve for itself while the
        // legacy file still resolves fully.
        Write(_folder, "broken/packages.config", "<packages><package id=");

        var results = (await _host.Resolve<NugetResolveOptionsAnalyzer>(_folder)).ToDictionary(r => r.PackageManagerFile);

        var legacy = results["legacy/packages.config"];
        Assert.Equal(DependencyResolverStatus.FullResults, legacy.DependencyResolverStatus);
        var deps = ResolverHost.ByName(legacy);
        Assert.Equal(["Newtonsoft.Json", "xunit"], deps.Keys.Order());
        Assert.All(deps.Values, d => Assert.True(d.IsDirect));
        Assert.True(deps["xunit"].IsDevelopment);
        Assert.False(deps["Newtonsoft.Json"].IsDevelopment);
        Assert.Equal(["Net472", "Net48"], deps["Newtonsoft.Json"].TargetFrameworks.Order());
        Assert.Equal(DependencyResolverStatus.FailedToResolve, results["broken/packages.config"].DependencyResolverStatus);
        // No command is run at all for packages.config files.
        Assert.Empty(_executor.Commands);
    }

    [Fact]
    public async Task EmbeddedFrameworkLists_GiveTheFrameworkAssemblyVersions()
    {
        var provider = _host.Get<IFrameworkDependenciesProvider>();

        // Each platform maps assembly names to versions. netstandard2.1 is checked through the
        // "netstandard" assembly, not System.Runtime.
        Assert.Equal("6.0.0.0", (await provider.GetFrameworkDependencies(DotNetPlatform.Net60))["System.Runtime"]);
        Assert.Equal("7.0.0.0", (await provider.GetFrameworkDependencies(DotNetPlatform.Net70))["System.Runtime"]);
        Assert.Equal("4.2.2.0", (await provider.GetFrameworkDependencies(DotNetPlatform.NetCoreApp31))["System.Runtime"]);
        Assert.Equal("5.0.0.0", (await provider.GetFrameworkDependencies(DotNetPlatform.Net50))["System.Runtime"]);
        Assert.Equal("2.1.0.0", (await provider.GetFrameworkDependencies(DotNetPlatform.NetStandard21))["netstandard"]);
        // net48 gives an empty dictionary rather than failing.
        Assert.Empty(await provider.GetFrameworkDependencies(DotNetPlatform.Net48));
    }

    /// <summary>`offline -s DIR` with the installed SDK restoring from NuGet.</summary>
    [Fact]
    public void Program_ResolvesProjectsAndPackagesConfig()
    {
        // The manifests go in a fresh folder. Offline asserts a zero exit code, so the invalid
        // bad.csproj must not fail the whole run.
        var root = ProgramRunner.NewFolder();
        Write(root, "app/app.csproj", """
            <Project Sdk="Microsoft.NET.Sdk">
              <PropertyGroup><TargetFramework>net10.0</TargetFramework></PropertyGroup>
              <ItemGroup>
                <PackageReference Include="Newtonsoft.Json" Version="13.0.4" />
                <PackageReference Include="Polly" Version="8.4.2" />
              </ItemGroup>
            </Project>
            """);
        // The harmless mistake: a project file that is not valid XML.
        Write(root, "bad/bad.csproj", "<Project Sdk=\"Microsoft.NET.Sdk\">\n  <PropertyGroup>\n");
        Write(root, "legacy/packages.config",
            "<packages><package id=\"Newtonsoft.Json\" version=\"12.0.3\" targetFramework=\"net472\" /></packages>");

        // An empty dictionary passes no extra environment variables to the program.
        var run = Offline(root, new Dictionary<string, string>());

        var app = run.Manifest("app/app.csproj");
        Assert.True(Status(app) == "FullResults", run.Output);
        Assert.Equal("Nuget", (string)app["ResolvingModuleType"]!);
        var deps = Dependencies(app);
        // Keys are name@version. The transitive Polly.Core comes from the real restore, not from
        // any file written here.
        Assert.Equal(["Newtonsoft.Json@13.0.4", "Polly.Core@8.4.2", "Polly@8.4.2"], deps.Keys.Order());
        Assert.True((bool)deps["Polly@8.4.2"]["IsDirect"]!);
        Assert.False((bool)deps["Polly@8.4.2"]["IsDevelopment"]!);
        Assert.Equal(["Polly.Core@8.4.2"], Children(deps["Polly@8.4.2"]));
        Assert.False((bool)deps["Polly.Core@8.4.2"]["IsDirect"]!);

        var bad = run.Manifest("bad/bad.csproj");
        Assert.Equal("FailedToResolve", Status(bad));
        Assert.Contains("Failed to create package lock file", (string)bad["Message"]!);

        // The packages.config manifest is resolved in the same run as the two project files.
        Assert.Equal(["Newtonsoft.Json@12.0.3"], Dependencies(run.Manifest("legacy/packages.config")).Keys);
    }
}
