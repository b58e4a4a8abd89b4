using Autofac;
using Autofac.Features.Indexed;
using Peldera.Logging.Autofac.Extensions;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;
using Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.UserContextConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.ScaResolver;

namespace Security.Tests.Resolvers.Shared;

/// <summary>
/// The program's resolver registrations (ScaResolverRegistrar), optionally with a stand-in for the
/// command executor, driven as the source resolver drives them: the analyzers pick manifests, the
/// resolver each names resolves them. Results use the old tree (children listed per dependency).
/// </summary>
public sealed class ResolverHost : IDisposable
{
    private readonly IContainer _container;

    public ResolverHost(ICommandExecutor? commandExecutor = null)
    {
        var builder = new ContainerBuilder();
        builder.RegisterExtendedLoggerModule();
        builder.RegisterModule<ScaResolverRegistrar>();
        if (commandExecutor != null)
        {
            builder.RegisterInstance(commandExecutor).As<ICommandExecutor>();
        }

        _container = builder.Build();
    }

    public ScanArguments Arguments { get; } = new() { ShouldResolvePartialResults = false, ScanTimeoutInSeconds = 600 };

    /// <summary>Runs the analyzer of type T over the folder's files and resolves what it configured.</summary>
    public async Task<List<DependencyResolutionResult>> Resolve<T>(string folder) where T : IResolveOptionsAnalyzer
    {
        // The providers hold the arguments per async flow, so they are set in the caller's flow.
        _container.Resolve<IScanArgumentsProvider>().SetScanArguments(Arguments);
        _container.Resolve<ICancellationTokenProvider>().SetScanCancellationToken(Arguments.ScanTimeoutInSeconds);
        await using var scope = _container.BeginLifetimeScope();

        var files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
            .Select(f => Path.GetRelativePath(folder, f)).OrderBy(f => f).ToList();
        var analyzer = scope.Resolve<IEnumerable<IResolveOptionsAnalyzer>>().OfType<T>().Single();
        var configuration = await analyzer.GenerateResolveOptions(files, folder);
        var resolvers = scope.Resolve<IIndex<string, IDependencyResolver>>();

        var results = new List<DependencyResolutionResult>();
        foreach (var (manifest, options) in configuration.FileResolveConfigurations)
        {
            results.AddRange(await resolvers[options.DependencyResolver].ResolveDependencies(folder, manifest, options));
        }

        return results;
    }

    public T Get<T>() where T : notnull => _container.Resolve<T>();

    /// <summary>The user and project contexts the program sets for each scan, in the caller's async flow.</summary>
    public void SetContexts(string folder)
    {
        Get<IProjectContextProvider>().SetProjectContext(new ProjectContext(folder, ProgramRunner.NewFolder(), Arguments, null));
        Get<IUserContextProvider>().SetUserContext(new DefaultUserContext(Arguments, Get<IOperatingSystemProvider>(), Get<System.IO.Abstractions.IFileSystem>()));
    }

    public void Dispose() => _container.Dispose();

    /// <summary>The dependencies of an old-tree result by name, each with its children's names.</summary>
    public static Dictionary<string, ResolvedDependencyV1> ByName(DependencyResolutionResult result) =>
        ((DependencyResolutionResultV1)result).Dependencies.GroupBy(d => d.Id.Name).ToDictionary(g => g.Key, g => g.First());

    /// <summary>
    /// A fresh dependency resolution service (012's registrations only), filled by the caller and
    /// ended as an old tree.
    /// </summary>
    public static DependencyResolutionResultV1 OldTree(Action<IDependencyResolutionService> fill)
    {
        var builder = new ContainerBuilder();
        builder.RegisterExtendedLoggerModule();
        builder.RegisterModule<PackageManagersDomainRegistrar>();
        using var container = builder.Build();
        var service = container.Resolve<IDependencyResolutionService>();
        fill(service);
        return (DependencyResolutionResultV1)service.EndDependencyResolutionOldTree();
    }

    /// <summary>The dependencies of an old-tree result by "name:version".</summary>
    public static Dictionary<string, ResolvedDependencyV1> ById(DependencyResolutionResult result) =>
        ((DependencyResolutionResultV1)result).Dependencies.ToDictionary(d => d.Id.ToString());
}

/// <summary>A scan folder and a resolver host whose commands the stand-in executor answers.</summary>
public abstract class FakeExecutorResolverTests : IDisposable
{
    protected readonly string _folder = ProgramRunner.NewFolder();
    protected readonly FakeCommandExecutor _executor = new();
    protected readonly ResolverHost _host;

    protected FakeExecutorResolverTests() => _host = new ResolverHost(_executor);

    public void Dispose() => _host.Dispose();
}

/// <summary>
/// Answers commands from a table: the last answer whose text the command contains wins; anything else
/// succeeds with no output.
/// </summary>
public sealed class FakeCommandExecutor : ICommandExecutor
{
    private readonly List<(string Part, CommandResult Result)> _answers = [];

    public List<string> Commands { get; } = [];

    /// <summary>Called with each command before it is answered, e.g. to look at files it would read.</summary>
    public Action<CommandRequest>? OnCommand { get; set; }

    public FakeCommandExecutor Answer(string commandPart, string output, int exitCode = 0)
    {
        _answers.Add((commandPart, new CommandResult(output, exitCode == 0 ? "" : "failed", exitCode)));
        return this;
    }

    public Task<CommandResult> ExecuteCommand(CommandRequest request)
    {
        lock (Commands)
        {
            Commands.Add(request.Command);
        }

        OnCommand?.Invoke(request);

        var match = _answers.LastOrDefault(a => request.Command.Contains(a.Part));
        return Task.FromResult(match.Result ?? new CommandResult("", "", 0));
    }

    public Task<CommandResult> ExecuteCommandAndReadOutputFile(CommandRequest request) => ExecuteCommand(request);

    public async Task<bool> IsCommandSuccessfullyExecuted(CommandRequest request) =>
        (await ExecuteCommand(request)).ExitCode == 0;
}
