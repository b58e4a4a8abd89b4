/*
 * Builds an Autofac container with the logger, infrastructure and local executor modules, then
 * runs real shell commands in a fresh temp folder. Dispose deletes that folder along with the
 * container. The tests cover request variables and working directory, output read through a file,
 * exit codes with error text, and retries when error output matches a retry rule.
 */
using Autofac;
using Peldera.Logging.Autofac.Extensions;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.CommandExecution.Local;
using Peldera.SourceResolver.Infrastructure;
using Xunit;

namespace Security.Tests.CommandExecution;

/// <summary>
/// The local executor (030) resolved from a container built with LocalCommandExecutorRegistrar.
/// </summary>
public sealed class LocalCommandExecutorTests : IDisposable
{
    private readonly IContainer _container;
    private readonly string _directory = Directory.CreateTempSubdirectory("h030-").FullName;

    public LocalCommandExecutorTests()
    {
        var builder = new ContainerBuilder();
        builder.RegisterExtendedLoggerModule();
        builder.RegisterModule<InfrastructureRegistrar>();
        builder.RegisterModule<LocalCommandExecutorRegistrar>();
        _container = builder.Build();
    }

    /// <summary>
    /// Resolved on every use. The tests only rely on it being a LocalCommandExecutor.
    /// </summary>
    private ICommandExecutor Executor => _container.Resolve<ICommandExecutor>();

    [Fact]
    public async Task RunsThroughTheShellWithEnvironmentVariableAndWorkingDirectory()
    {
        Assert.IsType<LocalCommandExecutor>(Executor);
        var request = new CommandRequest(
            _directory,
            "echo $GREETING from $(pwd) && echo \\\"two  spaces\\\"",
            new Dictionary<string, string> { ["GREETING"] = "hello" },
            ExecutionEnvironment.Default);

        var result = await Executor.ExecuteCommand(request);

        Assert.True(result.Success, result.Error);
        // $GREETING comes from the request's variables and pwd from its working directory. The
        // double space survives because the escaped quotes reach the shell as real quotes, and
        // echo's trailing newline is not part of Output.
        Assert.Equal($"hello from {_directory}\ntwo  spaces", result.Output);

        var fromFile = await Executor.ExecuteCommandAndReadOutputFile(
            new CommandRequest(_directory, "echo note >&2; printf 'a\\nb'", ExecutionEnvironment.Default));
        // Output is read from the file while stderr still fills Error. printf writes two lines
        // with no final newline.
        Assert.Equal(("a\nb", "note", 0), (fromFile.Output, fromFile.Error, fromFile.ExitCode));
        // This request carries only the command true, with no working directory.
        Assert.True(await Executor.IsCommandSuccessfullyExecuted(new CommandRequest("true", ExecutionEnvironment.Default)));
    }

    [Fact]
    public async Task FailingCommandReturnsExitCodeAndErrorText()
    {
        var result = await Executor.ExecuteCommand(
            new CommandRequest(_directory, "echo partial; echo 'no such package' >&2; exit 3", ExecutionEnvironment.Default));

        Assert.False(result.Success);
        Assert.Equal(3, result.ExitCode);
        Assert.Equal("no such package", result.Error);
        // Standard output written before the failure is still returned next to the exit code and
        // stderr.
        Assert.Equal("partial", result.Output);
        Assert.False(await Executor.IsCommandSuccessfullyExecuted(new CommandRequest(_directory, "exit 1", ExecutionEnvironment.Default)));
    }

    [Fact]
    public async Task FailureMatchingARetryRuleIsRunAgain()
    {
        var result = await Executor.ExecuteCommand(
            new CommandRequest(_directory, "echo run >> runs.txt; echo 'Connection  RESET by peer' >&2; exit 1", ExecutionEnvironment.Default));
        var plainFailure = await Executor.ExecuteCommand(
            new CommandRequest(_directory, "echo run >> plain.txt; exit 1", ExecutionEnvironment.Default));

        Assert.Equal((1, 1), (result.ExitCode, plainFailure.ExitCode));
        // The stderr text matches a retry rule, so that command runs three times and appends three
        // lines. The plain failure appends one line, and both still end with exit code 1.
        Assert.Equal(3, File.ReadAllLines(Path.Combine(_directory, "runs.txt")).Length);
        Assert.Single(File.ReadAllLines(Path.Combine(_directory, "plain.txt")));
    }

    public void Dispose()
    {
        _container.Dispose();
        Directory.Delete(_directory, recursive: true);
    }
}
