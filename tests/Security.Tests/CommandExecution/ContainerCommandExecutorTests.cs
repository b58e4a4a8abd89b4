/*
 * Runs the container command executor against the docker and kubectl scripts in the repository's
 * stubs folder, placed first on PATH. The constructor creates a scan folder and a separate
 * container work folder, each with a "my app" subfolder, and sets the variables the scripts read.
 * SetEnvironment saves every variable before changing it, and Dispose restores them. Each theory
 * case picks docker or kubectl through IsKubernetes, builds the Autofac container, and checks the
 * resolved image, a plain command, a command read through an output file and a failing command.
 */
using System.Runtime.CompilerServices;
using Autofac;
using Peldera.Logging.Autofac.Extensions;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.Container;
using Peldera.SourceResolver.CommandExecution.Container.ContainerManagement;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Xunit;

namespace Security.Tests.CommandExecution;

/// <summary>
/// The container executor (031) with the docker and kubectl stand-ins of stubs/ on PATH: the
/// command is wrapped into docker exec / kubectl exec and runs locally in the scan folder.
/// </summary>
public sealed class ContainerCommandExecutorTests : IDisposable
{
    /// <summary>
    /// Eight random hex characters keep runs apart. The same id names the scan folder and is later
    /// passed as InternalExecutionId, so the two agree.
    /// </summary>
    private readonly string _executionId = "h030" + Guid.NewGuid().ToString("N")[..8];
    private readonly string _scanRoot;
    // The stand-ins' "container" work directory: a different folder, so output shows the command
    // really went through docker exec / kubectl exec.
    private readonly string _containerRoot = Directory.CreateTempSubdirectory("h030-container-").FullName;
    /// <summary>
    /// Holds each variable's value from before the first change, or null when it was unset. TryAdd
    /// keeps that first value even if the variable is set twice.
    /// </summary>
    private readonly Dictionary<string, string> _savedEnvironment = new();

    public ContainerCommandExecutorTests()
    {
        _scanRoot = "/tmp/scans/" + _executionId;
        Directory.CreateDirectory(Path.Combine(_scanRoot, "my app"));
        Directory.CreateDirectory(Path.Combine(_containerRoot, "my app"));
        // SourceDirectory is the compile-time folder of this file,
        // tests/Security.Tests/CommandExecution, so three levels up is the repository root.
        var stubs = Path.GetFullPath(Path.Combine(SourceDirectory(), "..", "..", "..", "stubs"));
        SetEnvironment("PATH", $"{stubs}/docker:{stubs}/kubectl:{Environment.GetEnvironmentVariable("PATH")}");
        SetEnvironment("DOCKER_STANDIN_IMAGE", "reg.example/source-resolver:1");
        SetEnvironment("DOCKER_STANDIN_WORKDIR", _containerRoot);
        SetEnvironment("KUBECTL_STANDIN_IMAGE", "reg.example/source-resolver:2");
        SetEnvironment("KUBECTL_STANDIN_WORKDIR", _containerRoot);
    }

    [Theory]
    [InlineData(false, "reg.example/source-resolver:1")]
    [InlineData(true, "reg.example/source-resolver:2")]
    public async Task CommandRunsThroughTheContainerStandIn(bool kubernetes, string image)
    {
        SetEnvironment("IsKubernetes", kubernetes.ToString());
        var builder = new ContainerBuilder();
        builder.RegisterExtendedLoggerModule();
        builder.RegisterModule<InfrastructureRegistrar>();
        builder.RegisterModule<ContainersCommandExecutorRegistrar>();
        // ContainerInitializer (IStartable) asks docker inspect / kubectl get pod during Build.
        using var container = builder.Build();
        // Case false expects the docker image and case true the kubectl one, which shows
        // IsKubernetes picked the tool.
        Assert.Equal(image, ContainerInitializer.Image.Trim());

        container.Resolve<IScanArgumentsProvider>().SetScanArguments(new ScanArguments { InternalExecutionId = _executionId });
        var executor = container.Resolve<ICommandExecutor>();
        Assert.IsType<ContainerCommandExecutor>(executor);

        var result = await executor.ExecuteCommand(
            new CommandRequest(Path.Combine(_scanRoot, "my app"), "pwd && echo \\\"it's $((6 * 7))\\\"", ExecutionEnvironment.Npm7));
        Assert.True(result.Success, result.Error);
        Assert.Equal($"{_containerRoot}/my app\nit's 42", result.Output);

        var fromFile = await executor.ExecuteCommandAndReadOutputFile(
            new CommandRequest(_scanRoot, "echo from-file", ExecutionEnvironment.Composer));
        Assert.Equal("from-file", fromFile.Output);

        var failure = await executor.ExecuteCommand(
            new CommandRequest(_scanRoot, "echo broken >&2; exit 4", ExecutionEnvironment.Yarn));
        // Exit code 4 and the stderr text come back on the result as ExitCode and Error.
        Assert.Equal((4, "broken"), (failure.ExitCode, failure.Error));
    }

    private void SetEnvironment(string name, string value)
    {
        _savedEnvironment.TryAdd(name, Environment.GetEnvironmentVariable(name));
        Environment.SetEnvironmentVariable(name, value);
    }

    private static string SourceDirectory([CallerFilePath] string path = "") => Path.GetDirectoryName(path)!;

    public void Dispose()
    {
        foreach (var (name, value) in _savedEnvironment)
        {
            Environment.SetEnvironmentVariable(name, value);
        }

        // The scan root lives under /tmp/scans, not in a temp subdirectory, so it is deleted by
        // its full path.
        Directory.Delete(_scanRoot, recursive: true);
        Directory.Delete(_containerRoot, recursive: true);
    }
}
