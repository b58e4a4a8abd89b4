/*
 * Builds three local Poetry packages under pkgs, a scanned app that takes them by relative path,
 * locks the app with the real poetry binary and runs the program offline twice, the second time
 * with -i. HOME points inside the temporary root for both the lock and the scans, so poetry works
 * from one configuration that stays inside the test folder.
 */
using Xunit;
using static Security.Tests.ProgramRunner;
using static Security.Tests.Resolvers.OfflineRun;

namespace Security.Tests.Resolvers.Poetry;

/// <summary>
/// A Poetry project with a lock resolved by the program (029) with Debian's python3-poetry. Its
/// dependencies are local path packages outside the scanned folder, so nothing is downloaded.
/// </summary>
public sealed class PoetryProgramTests
{
    /// <summary>
    /// Writes a minimal single-module Poetry package at pkgs/name; the dependencies text is pasted
    /// verbatim under [tool.poetry.dependencies], so a caller passes a whole TOML "key = value"
    /// line.
    /// </summary>
    private static void Package(string folder, string name, string version, string dependencies = "") =>
        Write(folder, $"pkgs/{name}/pyproject.toml", $$"""
            [tool.poetry]
            name = "{{name}}"
            version = "{{version}}"
            description = ""
            authors = ["test <test@example.invalid>"]
            packages = [{include = "{{name}}.py"}]

            [tool.poetry.dependencies]
            python = "^3.7"
            {{dependencies}}

            [build-system]
            requires = ["poetry-core"]
            build-backend = "poetry.core.masonry.api"
            """);

    [Fact]
    public void OfflineResolvesLockedProjectAndLeavesPlainPyprojectToPip()
    {
        var root = ProgramRunner.NewFolder();
        var home = Path.Combine(root, "home");
        // alpha depends on beta through a sibling path, which gives the alpha -> beta edge
        // expected in the results.
        Package(root, "alpha", "1.0.0", "beta = {path = \"../beta\", develop = false}");
        Package(root, "beta", "2.0.0");
        Package(root, "gamma", "0.5.0");
        // scan is a sibling of pkgs, so the app's "../../pkgs" paths point outside the scanned
        // folder.
        var scan = Path.Combine(root, "scan");
        Write(scan, "app/pyproject.toml", """
            [tool.poetry]
            name = "app"
            version = "0.1.0"
            description = ""
            authors = ["test <test@example.invalid>"]

            [tool.poetry.dependencies]
            python = "^3.7"
            alpha = {path = "../../pkgs/alpha"}

            [tool.poetry.dev-dependencies]
            gamma = {path = "../../pkgs/gamma"}
            """);
        // The lock has to exist before the scan, since the analyzer pairs app/pyproject.toml with
        // app/poetry.lock; -n keeps poetry from prompting.
        RunTool("/usr/bin/poetry", new Dictionary<string, string> { ["HOME"] = home }, Path.Combine(scan, "app"), "lock", "-n");
        // No [tool.poetry]: the pip resolver takes it (and fails at once, pip having no index).
        Write(scan, "plain/pyproject.toml", "[project]\nname = \"plain\"\nversion = \"1.0\"\n");

        // PIP_NO_INDEX keeps the pip resolver, which takes plain/pyproject.toml, from reaching any
        // package index.
        var (exitCode, output, results) = Offline(scan, DebianToolsEnvironment(new Dictionary<string, string> { ["HOME"] = home, ["PIP_NO_INDEX"] = "1" }));

        Assert.True(exitCode == 0, output);
        var app = results["app/pyproject.toml"];
        Assert.Equal(("FullResults", "Poetry"), (app.Status, app.ModuleType));
        // gamma comes from [tool.poetry.dev-dependencies], hence its "dev" marker.
        Assert.Equal(new[] { "alpha 1.0.0 direct [beta]", "beta 2.0.0 []", "gamma 0.5.0 direct dev []" }, app.All());
        // The lock file gets its own result, marked as not to be resolved.
        Assert.Equal(("ShouldNotBeResolved", "Poetry"), (results["app/poetry.lock"].Status, results["app/poetry.lock"].ModuleType));
        // Only the module type is checked here, not the status of the pip run.
        Assert.Equal("Pip", results["plain/pyproject.toml"].ModuleType);

        // -i drops the development dependencies from the result.
        var withoutDev = Offline(scan, DebianToolsEnvironment(new Dictionary<string, string> { ["HOME"] = home, ["PIP_NO_INDEX"] = "1" }), "-i");
        // beta stays in the result as alpha's child; only the dev dependency gamma is gone.
        Assert.Equal(new[] { "alpha 1.0.0 direct [beta]", "beta 2.0.0 []" }, withoutDev.Results["app/pyproject.toml"].All());
    }
}
