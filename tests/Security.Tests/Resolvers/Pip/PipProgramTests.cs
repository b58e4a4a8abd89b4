using Xunit;
using static Security.Tests.ProgramRunner;
using static Security.Tests.Resolvers.OfflineRun;

namespace Security.Tests.Resolvers.Pip;

/// <summary>
/// Requirements files and setup-tools projects resolved by the program (019) with Debian's python3,
/// virtualenv and pip, against the local wheel folder: requirements through --pip-parameters, the
/// resolver's own tool installs and project builds through pip's environment settings.
/// </summary>
public sealed class PipProgramTests
{
    [Fact]
    public void OfflineResolvesRequirementsAndSetupToolsProjectsAndReportsARequirementThatCannotBeInstalled()
    {
        var folder = ProgramRunner.NewFolder();
        Write(folder, "app/requirements.txt", "alpha==1.0\n# the tree comes from pipdeptree\ngamma\n");
        Write(folder, "bad/requirements.txt", "alpha==1.0\nnot-in-index==3.1\n");
        // Extras are read through importlib_metadata and become development dependencies.
        Write(folder, "setup/setup.py",
            "from setuptools import setup\nsetup(name='proj', version='0.1', py_modules=[], install_requires=['alpha==1.0'], extras_require={'dev': ['gamma']})\n");
        Write(folder, "pep621/pyproject.toml", """
            [build-system]
            requires = ["setuptools"]
            build-backend = "setuptools.build_meta"

            [project]
            name = "pep"
            version = "0.2"
            dependencies = ["gamma==0.5"]

            [tool.setuptools]
            py-modules = []
            """);
        var config = Path.Combine(ProgramRunner.NewFolder(), "config.yml");
        File.WriteAllText(config, $"PipDepTreeVersion: \"{PipLocalIndex.PipDepTreeVersion}\"\n");
        var environment = new Dictionary<string, string> { ["PIP_NO_INDEX"] = "1", ["PIP_FIND_LINKS"] = PipLocalIndex.FindLinks };

        var (exitCode, output, results) = Offline(folder, DebianToolsEnvironment(environment), "-c", config, "--pip-parameters=" + PipLocalIndex.PipParameters);

        Assert.True(exitCode == 0, output);
        var app = results["app/requirements.txt"];
        Assert.Equal(("FullResults", "Pip"), (app.Status, app.ModuleType));
        Assert.Equal(new[] { "alpha 1.0 direct [beta]", "beta 2.0 []", "gamma 0.5 direct []" }, app.All());

        var setup = results["setup/setup.py"];
        Assert.Equal(("FullResults", "Pip"), (setup.Status, setup.ModuleType));
        Assert.Equal(new[] { "alpha 1.0 direct [beta]", "beta 2.0 []", "gamma 0.5 direct dev []" }, setup.All());
        var pep621 = results["pep621/pyproject.toml"];
        Assert.Equal(("FullResults", "Pip"), (pep621.Status, pep621.ModuleType));
        Assert.Equal(new[] { "gamma 0.5 direct []" }, pep621.All());

        // With partial results off (the program's setting) one failing requirement fails the file.
        var bad = results["bad/requirements.txt"];
        Assert.Equal(("FailedToResolve", "Pip"), (bad.Status, bad.ModuleType));
        Assert.Contains("Failed to install dependencies from manifest", bad.Message);
        Assert.Empty(bad.Dependencies);
    }
}
