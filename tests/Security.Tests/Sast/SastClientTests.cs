/*
 * Runs the SAST proxy client against a local server process that reads a JSON data file holding
 * one user and two projects. The fixture writes that file, starts the server once for all tests in
 * the class, and deletes both on Dispose. Each test builds a request from the server URL, a
 * password and either a project id or a project name. The client is expected to return the newest
 * scan of a project, or nothing if that scan is older than the threshold.
 */
using Autofac;
using Newtonsoft.Json.Linq;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Logger;
using Peldera.SastCorrelationInfra;
using Peldera.SastCorrelationInfra.Interfaces;
using Peldera.SastCorrelationInfra.Model;
using Xunit;

namespace Security.Tests.Sast;

/// <summary>Starts the SAST server stand-in (stubs/SastServer) on a free 127.0.0.1 port.</summary>
public sealed class SastServerFixture : IDisposable
{
    private readonly StandInProcess _server;
    private readonly string _dataFile = Path.GetTempFileName();

    public SastServerFixture()
    {
        // Project 101 has scans three days and one hour old, so scan 2 is the newest; project 102
        // has only one scan, 30 days old.
        File.WriteAllText(_dataFile, new JObject
        {
            ["users"] = new JArray(new JObject { ["name"] = "alice", ["password"] = "pw" }),
            ["projects"] = new JArray(
                new JObject
                {
                    ["id"] = "101", ["name"] = "app",
                    ["scans"] = new JArray(
                        Scan("1", DateTime.UtcNow.AddDays(-3), "Old_Query"),
                        Scan("2", DateTime.UtcNow.AddHours(-1), "SQL_Injection"))
                },
                new JObject { ["id"] = "102", ["name"] = "stale", ["scans"] = new JArray(Scan("3", DateTime.UtcNow.AddDays(-30), "XSS")) })
        }.ToString());

        _server = new StandInProcess("SastServer.dll", "--DataFile", _dataFile);
    }

    public string Url => _server.Url;

    /// <summary>
    /// The round-trip "O" format keeps the UTC kind and full precision of each date.
    /// </summary>
    private static JObject Scan(string id, DateTime date, string query) => new()
    {
        ["id"] = id, ["scanDate"] = date.ToString("O"), ["results"] = new JArray(new JObject { ["query"] = query })
    };

    public void Dispose()
    {
        _server.Dispose();
        File.Delete(_dataFile);
    }
}

public sealed class SastClientTests : IClassFixture<SastServerFixture>
{
    private readonly SastServerFixture _server;
    private readonly ISastProxyProvider _provider;

    public SastClientTests(SastServerFixture server)
    {
        _server = server;
        // Wired as ScaResolver's Program.RegisterSastConfigurations does, with the default 14-day threshold.
        var builder = new ContainerBuilder();
        builder.Register(_ => LogManager.GetLogger(typeof(SastServerProvider))).As<IExtendedLogger>();
        builder.RegisterModule<SastProviderRegistrar>();
        builder.RegisterInstance(new TestConfiguration()).As<ISastClientConfiguration>();
        // 20160 minutes is 14 days, the same value as OldResultsThresholdMinutes below.
        builder.Register(ctx => new SastServerProvider(ctx.Resolve<IClientsProvider>(), LogManager.GetLogger(typeof(SastServerProvider)),
            TimeSpan.FromMinutes(20160), null)).As<ISastServerProvider>().SingleInstance();
        _provider = builder.Build().Resolve<ISastProxyProvider>();
    }

    /// <summary>
    /// The password scheme is used for login; one of projectId and projectName picks the project
    /// and the other is null.
    /// </summary>
    private Task<string> Run(string password, string projectId, string projectName) =>
        _provider.RunSastProxyScanAsync(new SastProxyScanRequest(new SastServerSettings(_server.Url, "alice",
            new SastServerAuthenticationDetails("password", password), "/src", projectId, projectName, null)));

    [Fact]
    public async Task ByProjectId_ReturnsLatestResults()
    {
        var result = JObject.Parse(await Run("pw", "101", null));
        // The one-hour-old scan 2 is newer than the three-day-old scan 1, so its results come
        // back.
        Assert.Equal("2", (string)result["scanId"]);
        Assert.Equal("SQL_Injection", (string)result["results"]![0]!["query"]);
    }

    [Fact]
    public async Task ByProjectName_ReturnsLatestResults()
    {
        Assert.Equal("101", (string)JObject.Parse(await Run("pw", null, "app"))["projectId"]);
    }

    [Fact]
    public async Task WrongPassword_Throws()
    {
        // A wrong password makes the server answer 401, which reaches the test as
        // HttpRequestException carrying that status code.
        var refused = await Assert.ThrowsAsync<HttpRequestException>(() => Run("wrong", "101", null));
        Assert.Equal(System.Net.HttpStatusCode.Unauthorized, refused.StatusCode);
    }

    [Fact]
    public async Task ResultsOlderThanThreshold_ReturnEmpty()
    {
        // The stale project's only scan is 30 days old, past the 14-day threshold, so an empty
        // string comes back instead of results.
        Assert.Equal(string.Empty, await Run("pw", null, "stale"));
    }

    private sealed class TestConfiguration : ISastClientConfiguration
    {
        public string SastProxyHost => "http://nohost";
        public int GetStatusAndResultsRetries => 3;
        public int StatusCheckIntervalInSeconds => 1;
        public string SastProxyApiVersion => "v1";
        public int ScanTimeoutInMinutes => 2;
        public int ParallelScans => 1;
        public int Retries => 1;
        /// <summary>
        /// Must agree with the TimeSpan given to SastServerProvider in the constructor.
        /// </summary>
        public int OldResultsThresholdMinutes => 20160;
        public int EngineResultsSendTimeOut => 2;
        public int EngineResultsReceiveTimeOut => 15;
        public bool UseSastEngineDiscovery => false;
        public int StartScanTimeoutSeconds => 0;
        public ISastEnvironmentVariableNames SastEnvironmentVariableNames => null;
        public string SastUnSupportedLanguagesString => "JavaScript";
    }
}
