/*
 * Tests the dependency resolution service that the Autofac container, built from the
 * package-managers registrar, hands out. The constructor resets the service and sets manifest
 * file, module type and status before any dependency is added. Each test then adds dependencies
 * and child links and ends resolution in the new path-tree form, the old per-dependency children
 * form, or both. A local handler registered for the Maven request lets the MediatR mediator in the
 * same container be tested. xUnit makes one instance per test, so each test gets its own
 * container, which Dispose releases.
 */
using Autofac;
using MediatR;
using Newtonsoft.Json;
using Peldera.Logging.Autofac.Extensions;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.CrossPMCommunication;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Xunit;

namespace Security.Tests.PackageManagersDomain;

/// <summary>
/// The dependency tree builder (012 NewTreeBuilder) resolved through PackageManagersDomainRegistrar.
/// </summary>
public sealed class DependencyTreeBuilderTests : IDisposable
{
    /// <summary>
    /// Owns every object the container creates and is disposed after each test.
    /// </summary>
    private readonly IContainer _container;
    private readonly IDependencyResolutionService _service;

    public DependencyTreeBuilderTests()
    {
        var builder = new ContainerBuilder();
        builder.RegisterExtendedLoggerModule();
        builder.RegisterModule<PackageManagersDomainRegistrar>();
        builder.RegisterType<MavenHandler>()
            .As<IRequestHandler<NativeMavenApiRequest, IEnumerable<DependencyResolutionResult>>>();
        _container = builder.Build();
        _service = _container.Resolve<IDependencyResolutionService>();
        // The values set here are the ones the results carry: package.json and FullResults are
        // checked in the new tree, and Npm in the old one and after a JSON round trip.
        _service.ResetDependencyResolution();
        _service.SetPackageManagerFile("package.json");
        _service.SetResolvingModuleType(ResolvingModuleType.Npm);
        _service.SetDependencyResolverStatus(DependencyResolverStatus.FullResults);
    }

    public void Dispose() => _container.Dispose();

    // The six-argument constructor every resolver calls.
    internal static ResolvedDependencyV2 Dep(string name, bool isDirect = false) =>
        new(Guid.NewGuid(), name, "1.0", isDirect, false, ResolvingModuleType.Npm);

    // a -> b -> c, plus a node no root reaches.
    private void AddChain()
    {
        // Only a is marked direct, so it is the tree's single root.
        var a = Dep("a", true);
        var b = Dep("b");
        _service.AddDependency(a);
        _service.AddChildDependency(a, b);
        // c is created inline and is added only as b's child.
        _service.AddChildDependency(b, Dep("c"));
        // orphan is added at the top level but is not direct, and no child link points to it.
        _service.AddDependency(Dep("orphan"));
    }

    [Fact]
    public void NewTree_BuildsPathsFromRoots_AndDropsOrphans()
    {
        AddChain();

        // EndDependencyResolution returns the base result type; IsType checks that it is the new
        // form and casts it.
        var result = Assert.IsType<DependencyResolutionResultV2>(_service.EndDependencyResolution());

        // Maps names to node ids because the path tree is keyed by node id, not by name; orphan is
        // absent from both.
        var ids = result.Dependencies.ToDictionary(d => d.Id.Name, d => d.Id.NodeId);
        Assert.Equal(new[] { "a", "b", "c" }, ids.Keys.OrderBy(k => k));
        // DependenciesPath holds one entry per root, with each node's children nested under it.
        var a = Assert.Single(result.DependenciesPath);
        Assert.Equal(ids["a"], a.Key);
        var b = Assert.Single(a.Value.Children);
        Assert.Equal(ids["b"], b.Key);
        var c = Assert.Single(b.Value.Children);
        Assert.Equal(ids["c"], c.Key);
        Assert.Empty(c.Value.Children);
        Assert.Equal("package.json", result.PackageManagerFile);
        Assert.Equal(DependencyResolverStatus.FullResults, result.DependencyResolverStatus);
    }

    [Fact]
    public void OldTree_ListsChildrenPerDependency()
    {
        AddChain();

        var result = Assert.IsType<DependencyResolutionResultV1>(_service.EndDependencyResolutionOldTree());

        var byName = result.Dependencies.ToDictionary(d => d.Id.Name);
        Assert.Equal(new[] { "a", "b", "c" }, byName.Keys.OrderBy(k => k));
        Assert.True(byName["a"].IsDirect);
        Assert.Equal("b", Assert.Single(byName["a"].Children).Name);
        Assert.Equal("c", Assert.Single(byName["b"].Children).Name);
        Assert.Empty(byName["c"].Children);
    }

    [Fact]
    public void NoDirectDependency_GivesEmptyResultsWithStatus()
    {
        // lonely is not direct, so neither form has a root to start from; both come back empty
        // while still carrying the module type.
        _service.AddDependency(Dep("lonely"));

        // Both end calls run on the same service, and ending in one form does not stop the other
        // from being built.
        var v2 = Assert.IsType<DependencyResolutionResultV2>(_service.EndDependencyResolution());
        var v1 = Assert.IsType<DependencyResolutionResultV1>(_service.EndDependencyResolutionOldTree());

        Assert.Empty(v2.Dependencies);
        Assert.Empty(v2.DependenciesPath);
        Assert.Empty(v1.Dependencies);
        Assert.Equal(ResolvingModuleType.Npm, v1.ResolvingModuleType);
    }

    [Fact]
    public void Cycle_IsCutWhereTheBranchRepeats()
    {
        var a = Dep("a", true);
        var b = Dep("b");
        _service.AddDependency(a);
        _service.AddChildDependency(a, b);
        // b points back to a, closing the loop a -> b -> a.
        _service.AddChildDependency(b, a);

        var result = (DependencyResolutionResultV2)_service.EndDependencyResolution();

        var pathA = Assert.Single(result.DependenciesPath);
        var pathB = Assert.Single(pathA.Value.Children);
        var backToA = Assert.Single(pathB.Value.Children);
        // The loop shows up once more as a leaf (a, b, then a with no children), so the walk stops
        // where a node repeats on its own branch.
        Assert.Equal(pathA.Key, backToA.Key);
        Assert.Empty(backToA.Value.Children);
    }

    [Fact]
    public void EquivalentDependency_SharesOneNode()
    {
        var first = _service.AddDependency(Dep("a", true));
        var second = _service.AddDependency(Dep("a", true));

        // This holds although each Dep call makes a new Guid, so equivalence does not depend on
        // it.
        Assert.Equal(first, second);
        Assert.True(_service.ContainEquivalentOfDependency(Dep("a", true)));
        // The same name and version without the direct flag does not count as equivalent.
        Assert.False(_service.ContainEquivalentOfDependency(Dep("a")));
    }

    [Fact]
    public void PotentialPrivatePackages_AreAddedAsDirect_UnlessPresentOrVersionless()
    {
        _service.AddDependency(Dep("known", true));

        _service.AddPotentialPrivatePackage(
            new[] { new Package("private", "2.0"), new Package("known", "9.9"), new Package("noversion", "") },
            new[] { new Package("privateDev", "3.0") });

        var result = (DependencyResolutionResultV2)_service.EndDependencyResolution();
        var byName = result.Dependencies.ToDictionary(d => d.Id.Name);
        // known was already present and keeps version 1.0 rather than 9.9, and noversion, whose
        // version is empty, is left out. private from the first list and privateDev from the
        // second are added.
        Assert.Equal(new[] { "known", "private", "privateDev" }, byName.Keys.OrderBy(k => k));
        Assert.True(byName["private"].PotentialPrivate && byName["private"].IsDirect);
        Assert.True(byName["privateDev"].IsDevelopment);
        Assert.Equal("1.0", byName["known"].Id.Version);
    }

    [Fact]
    public void NewTreeResult_RoundTripsThroughJson()
    {
        AddChain();
        var written = JsonConvert.SerializeObject(_service.EndDependencyResolution());

        // Reading back as the base type still gives the new form, so the JSON carries enough to
        // choose the concrete type.
        var read = Assert.IsType<DependencyResolutionResultV2>(
            JsonConvert.DeserializeObject<DependencyResolutionResult>(written));

        Assert.Equal(3, read.Dependencies.Count);
        Assert.Equal(ResolvingModuleType.Npm, read.ResolvingModuleType);
        var a = Assert.Single(read.DependenciesPath);
        // The path key still matches a's node id after the round trip.
        Assert.Equal(read.Dependencies.Single(d => d.Id.Name == "a").Id.NodeId, a.Key);
        // For a -> b -> c, a's single child has a single child of its own.
        Assert.Single(Assert.Single(a.Value.Children).Value.Children);
    }

    [Fact]
    public async Task Mediator_SendsNativeMavenApiRequestToItsHandler()
    {
        // The mediator comes from the same container that holds the registrar's registrations and
        // MavenHandler.
        var mediator = _container.Resolve<IMediator>();

        var results = await mediator.Send(new NativeMavenApiRequest("/work/app", ResolvingModuleType.Gradle));

        // The handler joins working directory and manifest file, so /work/app/pom.xml shows that a
        // request built with two arguments uses pom.xml as its manifest.
        Assert.Equal("/work/app/pom.xml", Assert.Single(results).PackageManagerFile);
    }

    /// <summary>
    /// Answers with one new-form result built only from the request's fields, with no dependencies.
    /// </summary>
    private sealed class MavenHandler
        : IRequestHandler<NativeMavenApiRequest, IEnumerable<DependencyResolutionResult>>
    {
        public Task<IEnumerable<DependencyResolutionResult>> Handle(NativeMavenApiRequest request,
            CancellationToken cancellationToken) =>
            Task.FromResult<IEnumerable<DependencyResolutionResult>>(new[]
            {
                new DependencyResolutionResultV2
                {
                    PackageManagerFile = request.WorkingDirectory + "/" + request.ManifestFile,
                    ResolvingModuleType = request.ResolvingModuleType
                }
            });
    }
}
