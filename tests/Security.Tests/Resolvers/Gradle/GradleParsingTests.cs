/*
 * Exercises the Gradle parsing pieces through an Autofac container built from the resolver's
 * registrar modules: IGradleTextTreeRow.Parse on sample "gradle dependencies" output, scope
 * filters, FAILED rows, and IGradleSettingsFileReader. Resolve passes parsed rows through
 * TextTreeDependencyResolver into a resolution service and keys the result by name@version,
 * marking development nodes. A package found in both main and test configurations therefore shows
 * up under two keys. xUnit makes a new instance per test, so each test builds its own container
 * and disposes it through IDisposable.
 */
using Autofac;
using Peldera.Logging.Autofac.Extensions;
using Peldera.SourceResolver.Gradle;
using Peldera.SourceResolver.Gradle.Models;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.TextTreeParser;
using Xunit;

namespace Security.Tests.Resolvers.Gradle;

/// <summary>
/// What the Gradle resolver (027) rests on: the `gradle dependencies` text tree (one block per
/// configuration) and the settings.gradle reader.
/// </summary>
public sealed class GradleParsingTests : IDisposable
{
    /// <summary>
    /// Sample output: annotationProcessor is empty, compileClasspath has a ranged version and a
    /// project row with a "(*)" child, implementation has only "(n)" rows, and libb appears only in
    /// testCompileClasspath.
    /// </summary>
    private const string Output =
        "\n------------------------------------------------------------\nRoot project\n" +
        "------------------------------------------------------------\n\n" +
        "annotationProcessor - Annotation processors and their dependencies for source set 'main'.\nNo dependencies\n\n" +
        "compileClasspath - Compile classpath for source set 'main'.\n" +
        "+--- org.example.demo:liba:1.0.0\n" +
        "|    \\--- org.example.demo:libc:2.0.0\n" +
        "+--- org.example.demo:libd:1.+ -> 1.4.0\n" +
        "\\--- project :lib\n" +
        "     \\--- org.example.demo:libe:5.0 (*)\n\n" +
        "implementation - Implementation only dependencies for source set 'main'. (n)\n" +
        "\\--- org.example.demo:liba:1.0.0 (n)\n\n" +
        "testCompileClasspath - Compile classpath for source set 'test'.\n" +
        "+--- org.example.demo:liba:1.0.0\n" +
        "|    \\--- org.example.demo:libc:2.0.0\n" +
        "\\--- org.example.demo:libb:1.1.0\n\n" +
        "(*) - dependencies omitted (listed previously)\n";

    private readonly IContainer _container;

    public GradleParsingTests()
    {
        var builder = new ContainerBuilder();
        builder.RegisterExtendedLoggerModule();
        builder.RegisterModule<InfrastructureRegistrar>();
        builder.RegisterModule<PackageManagersDomainRegistrar>();
        builder.RegisterModule<GradleRegistrarModule>();
        _container = builder.Build();
    }

    public void Dispose() => _container.Dispose();

    /// <summary>Keyed by name@version, with " (dev)" for development nodes.</summary>
    private Dictionary<string, ResolvedDependencyV1> Resolve(IEnumerable<IGradleTextTreeRow> rows)
    {
        var service = _container.Resolve<IDependencyResolutionService>();
        TextTreeDependencyResolver<IGradleTextTreeRow>.ResolveTreeDependencies(rows, service);
        return ((DependencyResolutionResultV1)service.EndDependencyResolutionOldTree()).Dependencies
            .ToDictionary(d => $"{d.Id.Name}@{d.Id.Version}{(d.IsDevelopment ? " (dev)" : "")}");
    }

    [Fact]
    public void TextTree_GivesOneTreeOverAllConfigurations()
    {
        // Failures are not ignored, yet the parse succeeds and is not partial because the sample
        // holds no FAILED row.
        var parsed = _container.Resolve<IGradleTextTreeRow>().Parse(Output, ignoreFailedDependencies: false);
        Assert.False(parsed.IsPartialResult);

        var deps = Resolve(parsed.Dependencies);

        // Rows with a ranged requested version ("1.+ -> 1.4.0") keep the selected version; "(n)"
        // blocks are skipped; a project row is dropped and its children are promoted.
        // Configurations whose name holds "test" give development nodes.
        Assert.Equal(new[]
        {
            "org.example.demo:liba@1.0.0", "org.example.demo:liba@1.0.0 (dev)", "org.example.demo:libb@1.1.0 (dev)",
            "org.example.demo:libc@2.0.0", "org.example.demo:libc@2.0.0 (dev)", "org.example.demo:libd@1.4.0", "org.example.demo:libe@5.0"
        }, deps.Keys.OrderBy(k => k, StringComparer.Ordinal));
        // The ranged request "1.+ -> 1.4.0" keeps the selected version; the project row is left
        // out and its child promoted to direct.
        Assert.True(deps["org.example.demo:libe@5.0"].IsDirect);
        Assert.True(deps["org.example.demo:libd@1.4.0"].IsDirect);
        Assert.True(deps["org.example.demo:liba@1.0.0"].IsDirect);
        Assert.Equal("org.example.demo:libc", Assert.Single(deps["org.example.demo:liba@1.0.0"].Children).Name);
        // Both copies of liba, main and development, carry libc as their child.
        Assert.Equal("org.example.demo:libc", Assert.Single(deps["org.example.demo:liba@1.0.0 (dev)"].Children).Name);
        Assert.False(deps["org.example.demo:libc@2.0.0"].IsDirect);
        Assert.All(deps.Values, d => Assert.Equal(ResolvingModuleType.Gradle, d.ResolvingModuleType));
    }

    [Fact]
    public void ScopeFlags_SelectConfigurationsAndDevelopmentScopes()
    {
        var row = _container.Resolve<IGradleTextTreeRow>();

        // With compileClasspath both included and named as a development scope, only its four
        // packages remain and all are marked dev; libb is gone with testCompileClasspath.
        var included = Resolve(row.Parse(Output, false, includedScopes: new[] { "compileClasspath" }, devDependenciesScopes: new[] { "compileClasspath" }).Dependencies);
        Assert.Equal(new[] { "org.example.demo:liba@1.0.0 (dev)", "org.example.demo:libc@2.0.0 (dev)", "org.example.demo:libd@1.4.0 (dev)", "org.example.demo:libe@5.0 (dev)" },
            included.Keys.OrderBy(k => k, StringComparer.Ordinal));

        // Excluding compileClasspath leaves testCompileClasspath's three packages; the "(n)" rows
        // of implementation add none.
        var excluded = Resolve(row.Parse(Output, false, excludedScopes: new[] { "compileClasspath" }).Dependencies);
        Assert.Equal(new[] { "org.example.demo:liba@1.0.0 (dev)", "org.example.demo:libb@1.1.0 (dev)", "org.example.demo:libc@2.0.0 (dev)" },
            excluded.Keys.OrderBy(k => k, StringComparer.Ordinal));
    }

    [Fact]
    public void FailedRow_ThrowsUnlessFailuresAreIgnored()
    {
        // The last row carries the FAILED marker.
        const string failed = "compileClasspath - Compile classpath for source set 'main'.\n" +
                              "+--- org.example.demo:liba:1.0.0\n\\--- org.example.private:gone:3.0 FAILED\n";
        var row = _container.Resolve<IGradleTextTreeRow>();

        // With failures not ignored the parse throws this exception.
        Assert.Throws<PrivateArtifactoryInaccessibleException>(() => row.Parse(failed, ignoreFailedDependencies: false));

        // With failures ignored the result is flagged partial and the failed package is still kept
        // at 3.0.
        var partial = row.Parse(failed, ignoreFailedDependencies: true);
        Assert.True(partial.IsPartialResult);
        Assert.Contains("org.example.private:gone@3.0", Resolve(partial.Dependencies).Keys);
    }

    [Fact]
    public async Task SettingsReader_DropsCommentsAndFindsCustomBuildFileNames()
    {
        var folder = ProgramRunner.NewFolder();
        var settings = Path.Combine(folder, "settings.gradle");
        // A line comment, a block comment over two lines, a trailing comment, and buildFileName in
        // both quote styles.
        File.WriteAllText(settings,
            "// the modules\nrootProject.name = 'demo'\n\n/* two\n   modules */\ninclude 'app', 'lib' // and more later\n" +
            "project(':lib').buildFileName = 'lib.gradle'\nproject(':app-core').buildFileName = \"core.gradle\"\n");
        var reader = _container.Resolve<IGradleSettingsFileReader>();

        var content = (await reader.ReadSettingsFileContent(settings)).Select(l => l.Trim()).ToList();

        // After trimming, the lines hold no comment text and no blank entries: the comment-only
        // lines and the blank line are gone.
        Assert.Equal(new[] { "rootProject.name = 'demo'", "include 'app', 'lib'", "project(':lib').buildFileName = 'lib.gradle'", "project(':app-core').buildFileName = \"core.gradle\"" }, content);
        // The module name is passed without its leading colon, and either quote style is read.
        Assert.Equal("lib.gradle", reader.GetModuleCustomBuildFileName(content, "lib"));
        Assert.Equal("core.gradle", reader.GetModuleCustomBuildFileName(content, "app-core"));
        // A module with no buildFileName line gives an empty string.
        Assert.Equal(string.Empty, reader.GetModuleCustomBuildFileName(content, "app"));
        // A missing settings file gives an empty result, not an exception.
        Assert.Empty(await reader.ReadSettingsFileContent(Path.Combine(folder, "missing.gradle")));
    }
}
