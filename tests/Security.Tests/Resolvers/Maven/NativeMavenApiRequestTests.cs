using System.IO.Abstractions;
using Autofac;
using MediatR;
using Peldera.Logging.Autofac.Extensions;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.UserContextConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.CrossPMCommunication;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.ScaResolver;
using Xunit;
using static Security.Tests.ProgramRunner;
using static Security.Tests.Resolvers.OfflineRun;

namespace Security.Tests.Resolvers.Maven;

/// <summary>
/// The MediatR request that Gradle's fallback sends to the Maven part (003): the handler runs the
/// `maven-resolver` tool (the stand-in of stubs/maven-resolver, which reads the pom's file://
/// repositories) and builds the tree from the JSON it writes. The program itself never takes this
/// path, as it turns partial results off, so the request goes through the program's container.
/// </summary>
public sealed class NativeMavenApiRequestTests
{
    [Fact]
    public async Task Request_IsAnsweredFromTheMavenResolverTool()
    {
        var root = ProgramRunner.NewFolder();
        var project = Path.Combine(root, "project");
        SeedMavenRepository(Path.Combine(root, "m2"));
        Write(project, "pom.xml",
            "<project xmlns=\"http://maven.apache.org/POM/4.0.0\"><modelVersion>4.0.0</modelVersion>" +
            "<groupId>org.example</groupId><artifactId>app</artifactId><version>1.0</version>" +
            $"<repositories><repository><id>seed</id><url>file://{root}/m2</url></repository></repositories><dependencies>" +
            "<dependency><groupId>org.example.demo</groupId><artifactId>liba</artifactId><version>1.0.0</version></dependency>" +
            "<dependency><groupId>org.example.demo</groupId><artifactId>libb</artifactId><version>1.1.0</version><scope>test</scope></dependency>" +
            "<dependency><groupId>org.example.private</groupId><artifactId>gone</artifactId><version>3.0</version></dependency>" +
            "</dependencies></project>\n");

        var builder = new ContainerBuilder();
        builder.RegisterExtendedLoggerModule();
        builder.RegisterModule<ScaResolverRegistrar>();
        await using var container = builder.Build();
        var scanArguments = new ScanArguments
        {
            EnvironmentVariables = { ["PATH"] = PathWithStubFirst("maven-resolver") }
        };
        container.Resolve<IScanArgumentsProvider>().SetScanArguments(scanArguments);
        container.Resolve<IUserContextProvider>().SetUserContext(
            new DefaultUserContext(scanArguments, container.Resolve<IOperatingSystemProvider>(), container.Resolve<IFileSystem>()));

        var result = Assert.Single(await container.Resolve<IMediator>().Send(new NativeMavenApiRequest(project, ResolvingModuleType.Gradle)));

        // A direct dependency that could not be resolved turns the result partial and is listed as
        // potentially private.
        Assert.Equal(DependencyResolverStatus.PartialResults, result.DependencyResolverStatus);
        Assert.Equal(ResolvingModuleType.Gradle, result.ResolvingModuleType);
        var deps = ((DependencyResolutionResultV1)result).Dependencies.ToDictionary(d => $"{d.Id.Name}@{d.Id.Version}");
        Assert.Equal(new[] { "org.example.demo:liba@1.0.0", "org.example.demo:libb@1.1.0", "org.example.demo:libc@2.0.0", "org.example.private:gone@3.0" },
            deps.Keys.OrderBy(k => k));
        Assert.True(deps["org.example.private:gone@3.0"].PotentialPrivate);
        Assert.Empty(deps["org.example.private:gone@3.0"].Children);
        Assert.False(deps["org.example.demo:liba@1.0.0"].PotentialPrivate);
        Assert.True(deps["org.example.demo:liba@1.0.0"].IsDirect);
        Assert.Equal("org.example.demo:libc", Assert.Single(deps["org.example.demo:liba@1.0.0"].Children).Name);
        Assert.False(deps["org.example.demo:libc@2.0.0"].IsDirect);
        Assert.True(deps["org.example.demo:libb@1.1.0"].IsDevelopment);
        // The temporary local repository and output file are gone.
        Assert.Equal(new[] { "pom.xml" }, Directory.GetFileSystemEntries(project).Select(Path.GetFileName));
    }
}
