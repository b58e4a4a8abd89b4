using System.Diagnostics;
using Autofac;
using Peldera.Logging.Autofac.Extensions;
using Peldera.SourceResolver.Gradle;
using Peldera.SourceResolver.Gradle.Fallback.Templates;
using Peldera.SourceResolver.Gradle.Models;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.PackageManagersDomain;
using Xunit;
using static Security.Tests.ProgramRunner;
using static Security.Tests.Resolvers.OfflineRun;

namespace Security.Tests.Resolvers.Gradle;

/// <summary>
/// `offline -s DIR` on build.gradle projects, resolved by Debian's gradle (4.4.1): a root project
/// with a module listed in settings.gradle, both reading a seeded Maven-layout repository through a
/// file:// URL, and a build file with a syntax error. Also the fallback's embedded template: a
/// build file rewritten from it is still one gradle can run.
/// </summary>
public sealed class GradleProgramTests
{
    [Fact]
    public void MultiModuleProject_GivesATreePerBuildFileAndASyntaxErrorFails()
    {
        var root = ProgramRunner.NewFolder();
        var project = Path.Combine(root, "project");
        SeedMavenRepository(Path.Combine(root, "m2"));
        // The same repositories block goes into both build files.
        var repositories = $"repositories {{\n    maven {{ url 'file://{root}/m2' }}\n}}\n";
        // settings.gradle includes lib, so lib/build.gradle is a module of the root build.
        Write(project, "settings.gradle", "rootProject.name = 'demo'\ninclude 'lib'\n");
        Write(project, "build.gradle",
            "apply plugin: 'java'\n" + repositories +
            "dependencies {\n    implementation 'org.example.demo:liba:1.0.0'\n    testImplementation 'org.example.demo:libb:1.1.0'\n}\n");
        Write(project, "lib/build.gradle",
            "apply plugin: 'java'\n" + repositories + "dependencies {\n    implementation 'org.example.demo:libc:2.0.0'\n}\n");
        // The harmless mistake: a build file gradle can't compile (a standalone build of its own).
        Write(project, "broken/settings.gradle", "rootProject.name = 'broken'\n");
        // The dependencies block is never closed.
        Write(project, "broken/build.gradle", "apply plugin: 'java'\ndependencies {\n    implementation 'a:b:1.0'\n");

        // No extra environment variables are set for this run.
        var run = Offline(project, new Dictionary<string, string>());

        var main = run.Manifest("build.gradle");
        Assert.True(Status(main) == "FullResults", run.Output);
        Assert.Equal("Gradle", (string)main["ResolvingModuleType"]!);
        var deps = Dependencies(main);
        // libc is not declared in the root build file; it appears as liba's child and is not
        // direct.
        Assert.Equal(new[] { "org.example.demo:liba@1.0.0", "org.example.demo:libb@1.1.0", "org.example.demo:libc@2.0.0" },
            deps.Keys.Distinct().OrderBy(k => k));
        Assert.True((bool)deps["org.example.demo:liba@1.0.0"]["IsDirect"]!);
        Assert.Equal(new[] { "org.example.demo:libc@2.0.0" }, Children(deps["org.example.demo:liba@1.0.0"]));
        Assert.False((bool)deps["org.example.demo:libc@2.0.0"]["IsDirect"]!);
        // libb, declared with testImplementation, is the development node.
        Assert.True((bool)deps["org.example.demo:libb@1.1.0"]["IsDevelopment"]!);

        var module = run.Manifest(Path.Combine("lib", "build.gradle"));
        Assert.Equal("FullResults", Status(module));
        // The module has exactly one direct, non-development dependency.
        var moduleDependency = Assert.Single(Dependencies(module).Values.Where(d => (bool)d["IsDirect"]! && !(bool)d["IsDevelopment"]!));
        Assert.Equal("org.example.demo:libc", (string)moduleDependency["Id"]!["Name"]!);

        var broken = run.Manifest(Path.Combine("broken", "build.gradle"));
        Assert.Equal("FailedToResolve", Status(broken));
        Assert.Contains("Gradle package manager failed", (string)broken["Message"]!);
        // The build file is given back as it was.
        Assert.Equal("apply plugin: 'java'\ndependencies {\n    implementation 'a:b:1.0'\n",
            File.ReadAllText(Path.Combine(project, "broken", "build.gradle")));
    }

    [Fact]
    public async Task FallbackTemplate_RewritesABuildFileGradleCanStillRun()
    {
        var root = ProgramRunner.NewFolder();
        SeedMavenRepository(Path.Combine(root, "m2"));
        var project = Path.Combine(root, "project");
        Directory.CreateDirectory(project);
        // The build file uses an ext variable in buildscript, an empty repositories block, a
        // plugins block, "${libaVersion}" interpolation, and an apply line after the dependencies
        // block.
        var original =
            "buildscript {\n    ext {\n        libaVersion = '1.0.0'\n    }\n    repositories {\n    }\n}\n" +
            "plugins {\n    id 'java'\n}\n" +
            $"repositories {{\n    maven {{ url 'file://{root}/m2' }}\n}}\n" +
            "dependencies {\n    implementation \"org.example.demo:liba:${libaVersion}\"\n    testImplementation 'org.example.demo:libb:1.1.0'\n}\napply plugin: 'java'\n";

        var builder = new ContainerBuilder();
        builder.RegisterExtendedLoggerModule();
        builder.RegisterModule<InfrastructureRegistrar>();
        builder.RegisterModule<PackageManagersDomainRegistrar>();
        builder.RegisterModule<GradleRegistrarModule>();
        await using var container = builder.Build();
        // The project folder is both source and target and the module list is empty, so
        // build.gradle is written into project.
        await container.Resolve<CommonTemplate>().ApplyTemplate(project, project, original, new List<GradleModule>());

        var rewritten = File.ReadAllText(Path.Combine(project, "build.gradle"));
        Assert.DoesNotContain("@", rewritten.Replace("${", ""));
        Assert.Contains("libaVersion = '1.0.0'", rewritten);
        Assert.Contains("id 'java'", rewritten);
        // An empty block keeps its level, and the last line is kept.
        Assert.Contains("apply plugin: 'java'", rewritten);

        // The template brings its own repositories (mavenLocal, mavenCentral), not the original
        // ones: point mavenLocal at the seeded repository.
        var gradle = Process.Start(new ProcessStartInfo("gradle", ["-q", "--offline", "--no-daemon", "dependencies", "--configuration", "testCompileClasspath", $"-Dmaven.repo.local={root}/m2"])
        {
            WorkingDirectory = project, RedirectStandardOutput = true, RedirectStandardError = true
        })!;
        // Standard error is read in the background while standard output is awaited, so neither
        // pipe can fill and stall gradle.
        var error = gradle.StandardError.ReadToEndAsync();
        var output = await gradle.StandardOutput.ReadToEndAsync();
        await gradle.WaitForExitAsync();
        Assert.True(gradle.ExitCode == 0, output + await error);
        Assert.Contains("org.example.demo:liba:1.0.0", output);
        // libc was never asked for by the build file; it arrives through liba from the seeded
        // repository.
        Assert.Contains("org.example.demo:libc:2.0.0", output);
        Assert.Contains("org.example.demo:libb:1.1.0", output);
    }
}
