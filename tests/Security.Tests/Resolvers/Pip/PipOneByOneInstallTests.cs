/*
 * Builds an Autofac container with logging, infrastructure and local command execution. From its
 * services it assembles, by hand, a PipCommandExecutor and an InstallDependenciesOneByOneStrategy
 * that share one file system, scan-arguments provider and logger. The test writes a requirements
 * file in which one requirement is absent from the local wheel folder, creates a virtualenv, and
 * installs through the strategy with pip limited to that folder. It then checks that only the
 * missing requirement is reported, that the other modules are present in the venv, and that only
 * the requirements file and venv remain. Each test instance owns a temporary folder, deleted
 * together with the container in Dispose.
 */
using Autofac;
using Peldera.Logging.Autofac.Extensions;
using Peldera.Logging.Logger;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.CommandExecution.Local;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.EmbeddedResources;
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Pip.CommandExecution;
using Peldera.SourceResolver.Pip.DependencyResolution;
using Xunit;
using IFileSystem = System.IO.Abstractions.IFileSystem;

namespace Security.Tests.Resolvers.Pip;

/// <summary>
/// The partial-results install (019): each requirement is installed on its own by the embedded
/// Templates/InstallOneByOne.sh, so one that cannot be installed is reported and the rest stay.
/// The program itself runs with partial results off, so this path is reached here directly.
/// </summary>
public sealed class PipOneByOneInstallTests : IDisposable
{
    private readonly IContainer _container;
    /// <summary>
    /// Each instance gets its own temporary folder, so the final folder listing sees only this
    /// test's entries.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("pip-one-by-one-").FullName;

    public PipOneByOneInstallTests()
    {
        var builder = new ContainerBuilder();
        builder.RegisterExtendedLoggerModule();
        builder.RegisterModule<InfrastructureRegistrar>();
        builder.RegisterModule<LocalCommandExecutorRegistrar>();
        _container = builder.Build();
    }

    /// <summary>The local (non-cloud) Python 3 executable.</summary>
    private sealed class Python3 : IPipExecutableService
    {
        public ExecutionEnvironment ExecutionEnvironment => ExecutionEnvironment.Python3;
        public string GetExecutable() => "python3";
        public PythonVersion PythonVersion => PythonVersion.V3;
        public string GetInstallationVerificationCommand() => "python3 -m pip -V";
        /// <summary>
        /// Pinned to the pipdeptree version that PipLocalIndex builds, because pip can only install
        /// what that wheel folder holds.
        /// </summary>
        public string GetPipDepTreeDefaultVersion() => PipLocalIndex.PipDepTreeVersion;
        /// <summary>
        /// Matches the graphviz 0.20.1 wheel built by PipLocalIndex.
        /// </summary>
        public string GetGraphvizDefaultVersion() => "0.20.1";
    }

    [Fact]
    public async Task RequirementThatCannotBeInstalledIsReportedAndTheRestIsInstalled()
    {
        // Scan arguments are held per async flow, so they are set here in the test's own flow.
        _container.Resolve<IScanArgumentsProvider>().SetScanArguments(new ScanArguments
        {
            ShouldResolvePartialResults = true,
            EnvironmentVariables = { ["PATH"] = OfflineRun.SystemPath },
        });
        var requirements = Path.Combine(_folder, "requirements.txt");
        // Holds a pinned requirement, one that no local wheel provides, a comment line, and an
        // unpinned requirement. Together they check that a failing line is reported while the
        // others still install.
        File.WriteAllText(requirements, "alpha==1.0\nnot-in-index==3.1\n# a comment\ngamma\n");
        var logger = LogManager.GetLogger(typeof(PipOneByOneInstallTests));
        var fileSystem = _container.Resolve<IFileSystem>();
        var scanArgumentsProvider = _container.Resolve<IScanArgumentsProvider>();
        var resources = _container.Resolve<IEmbeddedResourceProvider>();
        var executor = new PipCommandExecutor(_container.Resolve<IOperatingSystemProvider>(), scanArgumentsProvider, new Python3(),
            _container.Resolve<ICommandExecutor>(), logger, resources, fileSystem);
        var strategy = new InstallDependenciesOneByOneStrategy(new RequirementFileFlagCollector(_container.Resolve<IRestClient>(), fileSystem),
            _container.Resolve<ICancellationTokenProvider>(), scanArgumentsProvider, fileSystem, logger, resources);
        // The venv sits inside _folder, which is why "venv" appears in the final listing.
        var venv = Path.Combine(_folder, "venv");

        Assert.True(strategy.CanInstall());
        await executor.CreateVirtualEnv(venv, _folder);
        // PipParameters add --no-index and --find-links to the local wheel folder, so nothing is
        // fetched from a remote index.
        var result = await strategy.TryInstall(venv, _folder, requirements, PipLocalIndex.PipParameters, executor, null);

        Assert.True(result.IsPartialResult);
        // The name and version are those written in the requirements file, split at "==".
        var failed = Assert.Single(result.PotentialPrivate);
        Assert.Equal(("not-in-index", "3.1"), (failed.Name, failed.Version));
        foreach (var module in new[] { "alpha.py", "beta.py", "gamma.py" })
        {
            // beta.py arrives only as alpha's requirement. Assert.Single also fails if a module is
            // installed twice.
            Assert.Single(Directory.GetFiles(venv, module, SearchOption.AllDirectories));
        }

        // The script is removed after the run.
        Assert.Equal(new[] { "requirements.txt", "venv" }, Directory.GetFileSystemEntries(_folder).Select(Path.GetFileName).OrderBy(n => n));
    }

    public void Dispose()
    {
        // The container is disposed before the folder is deleted with everything in it, including
        // the venv.
        _container.Dispose();
        Directory.Delete(_folder, recursive: true);
    }
}
