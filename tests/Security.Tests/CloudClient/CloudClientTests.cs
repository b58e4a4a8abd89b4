/*
 * Starts the cloud service from CloudService.dll once for the whole test class and builds a fresh
 * Autofac container for each client, with every server URL pointed at that one process. Each test
 * signs in first, then drives the client through project creation and update, or through a full
 * upload, scan and read of summary, warnings, counters, policies, settings and report files.
 * Because the server and its data outlive single tests, project names are made unique per test.
 * The configuration object is kept by the test and can still be changed after the container is
 * built.
 */
using System.IO.Abstractions;
using Autofac;
using ImageResolver.Domain;
using ImageResolver.Domain.Models;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Logger;
using Peldera.MicroserviceCommunication.Mvc.Autofac;
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using Peldera.SourceResolver.Infrastructure.Json;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using ScaAppClient;
using ScaAppClient.Exceptions;
using ScaAppClient.ServiceClients.AccessControl;
using ScaAppClient.ServiceClients.ProjectManagement;
using ScaAppClient.ServiceClients.ReportExporter;
using ScaAppClient.ServiceClients.ReportExporter.Enums;
using ScaAppClient.ServiceClients.RiskReport;
using ScaAppClient.ServiceClients.Settings.DTO;
using Xunit;
using ClientProxyService = ScaAppClient.ClientProxyService;
using IClientProxyService = ScaAppClient.IClientProxyService;

namespace Security.Tests.CloudClient;

/// <summary>
/// Starts the cloud stand-in (CloudService.dll, copied beside the tests) on a free local port.
/// </summary>
public sealed class CloudServiceFixture : IDisposable
{
    private readonly StandInProcess _process = new("CloudService.dll");

    public string Url => _process.Url;

    /// <summary>
    /// xUnit disposes a class fixture once, after the last test of the class, so the process runs
    /// for all three tests.
    /// </summary>
    public void Dispose() => _process.Dispose();
}

/// <summary>
/// IClassFixture makes every test here share one CloudServiceFixture, and so one server with shared
/// state.
/// </summary>
public sealed class CloudClientTests : IClassFixture<CloudServiceFixture>
{
    private readonly CloudServiceFixture _cloud;

    public CloudClientTests(CloudServiceFixture cloud) => _cloud = cloud;

    /// <summary>
    /// ProjectTeams and ProjectTags have setters, not init, so a test can change them on the
    /// instance already handed to the container. Account defaults to acme, the account used in
    /// every credential below.
    /// </summary>
    private sealed class Configuration : IScaAppClientConfiguration
    {
        public int ScanReportWaitForFinishDelayInSeconds { get; init; } = 1;
        public int ScanReportMaxRetries { get; init; } = 30;
        public string Account { get; init; } = "acme";
        public string ServerUrl { get; init; }
        public string ScaAppUrl { get; init; }
        public string AuthenticationServerUrl { get; init; }
        public IReadOnlyCollection<string> ProjectTeams { get; set; }
        public IReadOnlyCollection<string> ProjectTags { get; set; }
        public int OldResultsThresholdMinutes { get; init; }
        public IDictionary<ProxyType, Proxy> Proxies { get; init; }
        public int EngineResultsSendTimeOutMinutes { get; init; }
        public int EngineResultsReceiveTimeOutMinutes { get; init; }
    }

    // Registered as the CLI registers the cloud client (002 Program.CreateContainer).
    private (IScaAppClient Client, IContainer Container, Configuration Configuration) CreateClient()
    {
        // All three URLs name the same fixture server, which answers sign-in, app and API calls
        // alike.
        var configuration = new Configuration { ServerUrl = _cloud.Url, ScaAppUrl = _cloud.Url, AuthenticationServerUrl = _cloud.Url };
        var logger = LogManager.GetLogger(typeof(CloudClientTests));
        var builder = new ContainerBuilder();
        builder.RegisterModule(new ScaAppClientRegistrar(configuration));
        builder.RegisterType<ScaAppClient.ScaAppClient>().As<IScaAppClient>();
        builder.RegisterMicroserviceCommunication();
        // The same configuration and logger instances go to the registrar and to
        // ClientProxyService.
        builder.Register(_ => new ClientProxyService(configuration, logger)).As<IClientProxyService>();
        builder.RegisterType<CustomConverter>().As<ICustomConverter>();
        builder.RegisterType<FileSystem>().As<IFileSystem>();
        builder.Register(_ => logger).As<IExtendedLogger>();
        var container = builder.Build();
        // The container is returned too, so tests can resolve inner service clients (project
        // management, BFF, report exporter) from the same registrations as the client.
        return (container.Resolve<IScaAppClient>(), container, configuration);
    }

    /// <summary>
    /// The N format gives 32 hex digits without hyphens, for example project- followed by 32 hex
    /// characters, so no two tests see the same project on the shared server.
    /// </summary>
    private static string NewName() => $"project-{Guid.NewGuid():N}";

    [Fact]
    public async Task Authenticates_with_the_password_grant_and_rejects_a_wrong_password()
    {
        var (client, _, _) = CreateClient();
        await client.AuthenticateAsync(new AccessControlCredentials("alice", "alice-secret", "acme"));

        // A second client is built for the wrong password, so the first client's sign-in has no
        // part in this check.
        var (other, _, _) = CreateClient();
        var failure = await Assert.ThrowsAsync<AuthenticationFailedException>(
            () => other.AuthenticateAsync(new AccessControlCredentials("alice", "wrong", "acme")));
        Assert.Contains("BadRequest", failure.Message);
    }

    [Fact]
    public async Task Creates_finds_and_updates_a_project()
    {
        var (client, container, configuration) = CreateClient();
        await client.AuthenticateAsync(new AccessControlCredentials("alice", "alice-secret", "acme"));
        var projects = container.Resolve<IProjectManagementServiceClient>();
        var name = NewName();

        // The lookup gives null first, which shows the name is unused before
        // GetOrCreateProjectAsync creates it.
        Assert.Null(await projects.GetProjectIdAsync(name));
        // Teams and tags are set after the container is built. The tag env:prod is read back as
        // key env with value prod, so the colon splits key from value.
        configuration.ProjectTeams = ["red"];
        configuration.ProjectTags = ["env:prod"];
        var id = await client.GetOrCreateProjectAsync(name);
        var created = await projects.GetProjectIdAsync(name);
        Assert.Equal(id, created.Id);
        Assert.Equal(["red"], created.AssignedTeams);
        Assert.Equal("prod", created.Tags["env"]);

        // On the second call with the same name the same id comes back. Null teams leave the
        // assigned red team in place, while the tags are replaced: env becomes test, and owner,
        // which has no colon, is still stored as a key.
        configuration.ProjectTeams = null;
        configuration.ProjectTags = ["env:test", "owner"];
        Assert.Equal(id, await client.GetOrCreateProjectAsync(name));
        var updated = await projects.GetProjectIdAsync(name);
        Assert.Equal(["red"], updated.AssignedTeams);
        Assert.Equal("test", updated.Tags["env"]);
        Assert.True(updated.Tags.ContainsKey("owner"));
    }

    [Fact]
    public async Task Uploads_and_scans_then_reads_the_summary_warnings_policies_settings_and_reports()
    {
        var (client, container, _) = CreateClient();
        await client.AuthenticateAsync(new AccessControlCredentials("alice", "alice-secret", "acme"));
        var projectId = await client.GetOrCreateProjectAsync(NewName());

        // The second argument is true only for lodash and express, which matches the expected
        // DirectPackages of 2 among the 3 TotalPackages.
        var lodash = new ResolvedDependencyV2(new ResolvedDependencyId("lodash", "4.17.15"), true, false, ResolvingModuleType.Npm, false, false);
        var minimist = new ResolvedDependencyV2(new ResolvedDependencyId("minimist", "1.2.5"), false, false, ResolvingModuleType.Npm, false, false);
        var express = new ResolvedDependencyV2(new ResolvedDependencyId("express", "4.19.2"), true, false, ResolvingModuleType.Npm, false, false);
        // The second result, for web/package.json, has no packages and the status FailedToResolve.
        // It is what yields the single FailedToResolve warning that names that file.
        var result = new SourceResolverResult
        {
            ScanMetadata = { ScanPath = Path.GetTempPath() },
            DependencyResolutionResults =
            [
                new DependencyResolutionResultV2(new[] { lodash, minimist, express })
                {
                    PackageManagerFile = "package.json", ResolvingModuleType = ResolvingModuleType.Npm,
                    DependencyResolverStatus = DependencyResolverStatus.FullResults
                },
                new DependencyResolutionResultV2(new List<ResolvedDependencyV2>())
                {
                    PackageManagerFile = "web/package.json", ResolvingModuleType = ResolvingModuleType.Npm,
                    DependencyResolverStatus = DependencyResolverStatus.FailedToResolve
                }
            ]
        };
        // Both packages belong to image i1 and are the only container input. Their counts must
        // show up both in the summary and in the BFF counters.
        var containers = new ContainerResolution
        {
            ContainerImages = [new ContainerImage { ImageId = "i1", ImageName = "debian", ImageTag = "11" }],
            ContainerPackages =
            [
                new ContainerPackage { ImageId = "i1", Name = "openssl", Version = "1.1.1n-0+deb11u3", Type = "deb" },
                new ContainerPackage { ImageId = "i1", Name = "zlib1g", Version = "1:1.2.11.dfsg-2+deb11u1", Type = "deb" }
            ]
        };

        // The scan must end as Done, and its risk report id must equal the scan id, so later calls
        // use either one.
        var scan = await client.AnalyzeRiskAsync(result, "{}", containers, projectId, "1.0.0", [], ["origin=test"]);
        Assert.Equal(ScanStatusCode.Done, scan.ScanStatusCode);
        Assert.Equal(scan.ScanId, scan.RiskReportId);

        var summary = await client.GetRiskReportSummaryAsync(scan.RiskReportId);
        Assert.Equal(3, summary.TotalPackages);
        Assert.Equal(2, summary.DirectPackages);
        Assert.Equal(2, summary.HighVulnerabilityCount); // lodash and minimist
        Assert.Equal(1, summary.MediumVulnerabilityCount); // lodash
        Assert.Equal(0, summary.LowVulnerabilityCount);
        Assert.Equal(1, summary.MediumContainersVulnerabilityCount); // openssl (GraphQL)
        Assert.Equal(1, summary.UnknownContainersVulnerabilityCount); // zlib1g, Critical

        // Assert.Single also checks that the full resolution result adds no warning.
        var warning = Assert.Single(await client.GetRiskReportWarningsAsync(scan.RiskReportId));
        Assert.Equal("FailedToResolve", warning.WarningCode);
        Assert.Equal(["web/package.json"], warning.AffectedFiles);

        // A fresh client: the GraphQL client adds its authorization header again on each call (see BffServiceClient).
        var (graphQlClient, graphQlContainer, _) = CreateClient();
        // A different user, bob, signs in to the same acme account on this client.
        await graphQlClient.AuthenticateAsync(new AccessControlCredentials("bob", "bob-secret", "acme"));
        var counters = await graphQlContainer.Resolve<IBffServiceClient>().GetContainerVulnerabilitiesCountersAsync(scan.ScanId);
        // The tuple compares all four counters at once: 0 high, 1 medium, 0 low and 1 unknown.
        // These match the container counts of the summary above.
        Assert.Equal((0, 1, 0, 1), (counters.HighVulnerabilityCount, counters.MediumVulnerabilityCount,
            counters.LowVulnerabilityCount, counters.UnknownVulnerabilityCount));
        // The violated high-vulnerability policy agrees with the two high findings in the summary,
        // and its action is set to break the build.
        var policies = await client.GetPolicyEvaluationAsync(scan.ScanId);
        Assert.True(policies.Single(p => p.Name == "No high vulnerabilities").Actions.BreakBuild);
        Assert.True(policies.Single(p => p.Name == "No high vulnerabilities").IsViolated);
        Assert.False(policies.Single(p => p.Name == "Licences").IsViolated);

        // A round trip: the Python version written with the settings must be read back unchanged.
        await client.UpsertProjectSettings(projectId, new ProjectSettingsDto(true, "3.11"));
        Assert.Equal("3.11", (await client.GetProjectSettings(projectId)).PythonVersion);

        // A new GUID folder under the temp path keeps report files from different runs apart.
        var reports = Path.Combine(Path.GetTempPath(), "sca-tests", Guid.NewGuid().ToString("N"));
        // Two report types and two extensions are asked for. The checks expect files named
        // SCA_RiskReport or SCA_CycloneDxReport followed by the scan id, and they test the PDF
        // only by its %PDF-1.4 header read as text.
        await container.Resolve<IRiskReportExporter>().DownloadReports(scan.ScanId, "p", reports,
            [ReportType.Risk, ReportType.CycloneDx], [ReportContent.All], [ReportExtension.Json, ReportExtension.Pdf]);
        Assert.StartsWith("%PDF-1.4", File.ReadAllText(Path.Combine(reports, $"SCA_RiskReport_{scan.ScanId}.pdf")));
        Assert.Contains("lodash", File.ReadAllText(Path.Combine(reports, $"SCA_RiskReport_{scan.ScanId}.json")));
        Assert.Contains("CycloneDX", File.ReadAllText(Path.Combine(reports, $"SCA_CycloneDxReport_{scan.ScanId}.json")));
    }
}
