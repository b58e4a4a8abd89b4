using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Security.Tests.Online;

/// <summary>
/// The cloud stand-in (scans of project "failing" end Failed) and the SAST stand-in for runs of the
/// program's online/upload verbs, with helpers to make Unity projects and to read what the cloud stored.
/// </summary>
public sealed class OnlineFixture : IDisposable
{
    private readonly string _folder = ProgramRunner.NewFolder();

    public OnlineFixture()
    {
        Cloud = new StandInProcess("CloudService.dll", "--CloudService:FailProject=failing");
        var sastData = Path.Combine(_folder, "sast.json");
        File.WriteAllText(sastData, new JObject
        {
            ["users"] = new JArray(new JObject { ["name"] = "alice", ["password"] = "pw" }),
            ["projects"] = new JArray(new JObject
            {
                ["id"] = "101", ["name"] = "app", ["scans"] = new JArray(new JObject
                    { ["id"] = "2", ["scanDate"] = DateTime.UtcNow.AddHours(-1).ToString("O"), ["results"] = new JArray(new JObject { ["query"] = "SQL_Injection" }) })
            })
        }.ToString());
        Sast = new StandInProcess("SastServer.dll", "--DataFile", sastData);
        File.WriteAllText(Path.Combine(_folder, "Configuration.yml"), "ScanReportWaitForFinishDelayInSeconds: 1\n");
    }

    public StandInProcess Cloud { get; }

    public StandInProcess Sast { get; }

    public static readonly string[] Alice = ["-u", "alice", "-p", "alice-secret"];

    /// <summary>Runs the program with the verb and arguments given (its own -c, if given, replaces the fixture's), against the stand-ins.</summary>
    public (int ExitCode, string Output) Run(IDictionary<string, string> environment, params string[] args) =>
        ProgramRunner.Run(environment, [.. args, "-a", "acme", "--server-url", Cloud.Url, "--authentication-server-url", Cloud.Url,
            "--sca-app-url", Cloud.Url, .. args.Contains("-c") ? Array.Empty<string>() : ["-c", Path.Combine(_folder, "Configuration.yml")],
            "--logs-path", Path.Combine(_folder, "logs"),
            .. args.Contains("--report-path") ? Array.Empty<string>() : ["--report-path", Path.Combine(_folder, "reports")]]);

    public (int ExitCode, string Output) Run(params string[] args) => Run(null, args);

    /// <summary>A Unity project (Packages/manifest.json + packages-lock.json) with direct packages "name@version".</summary>
    public static string Unity(params string[] packages)
    {
        var folder = ProgramRunner.NewFolder();
        Directory.CreateDirectory(Path.Combine(folder, "Packages"));
        var split = packages.Select(p => p.Split('@')).ToList();
        File.WriteAllText(Path.Combine(folder, "Packages", "manifest.json"),
            new JObject { ["dependencies"] = new JObject(split.Select(p => new JProperty(p[0], p[1]))) }.ToString());
        // The lock file lists the same packages as direct registry entries at depth 0, with the
        // manifest's versions.
        File.WriteAllText(Path.Combine(folder, "Packages", "packages-lock.json"), new JObject
        {
            ["dependencies"] = new JObject(split.Select(p => new JProperty(p[0], new JObject { ["version"] = p[1], ["depth"] = 0, ["source"] = "registry" })))
        }.ToString());
        return folder;
    }

    /// <summary>
    /// Returns an empty string when the output has no 36-character id after "Scan Id: ".
    /// </summary>
    public static string ScanId(string output) => Regex.Match(output, @"Scan Id: ([0-9a-f-]{36})").Groups[1].Value;

    /// <summary>GETs a path of the cloud stand-in as alice.</summary>
    public JToken Get(string path)
    {
        using var http = new HttpClient();
        // Password grant for alice with the tenant passed in acr_values; the access token from the
        // response is then sent as a bearer header on the GET.
        var login = http.PostAsync($"{Cloud.Url}/identity/connect/token", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "password", ["client_id"] = "sca_resource_owner", ["scope"] = "sca_api",
            ["username"] = "alice", ["password"] = "alice-secret", ["acr_values"] = "Tenant:acme"
        })).Result.Content.ReadAsStringAsync().Result;
        http.DefaultRequestHeaders.Authorization = new("Bearer", (string)JObject.Parse(login)["access_token"]);
        return JToken.Parse(http.GetStringAsync(Cloud.Url + path).Result);
    }

    public JToken Project(string name) => Get($"/risk-management/projects?name={name}");

    public void Dispose()
    {
        Cloud.Dispose();
        Sast.Dispose();
    }
}

/// <summary>
/// A forwarding HTTP proxy on 127.0.0.1 that records the first request line of each connection. The
/// absolute-form request goes on unchanged to the origin, which accepts it.
/// </summary>
public sealed class ForwardingProxy : IDisposable
{
    /// <summary>
    /// Port 0 lets the system pick a free port, which Port reads back once the listener has
    /// started.
    /// </summary>
    private readonly TcpListener _listener = new(IPAddress.Loopback, 0);

    public ForwardingProxy()
    {
        _listener.Start();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                var client = await _listener.AcceptTcpClientAsync();
                _ = Task.Run(async () =>
                {
                    using var _ = client;
                    var stream = client.GetStream();
                    var buffer = new byte[65536];
                    var read = await stream.ReadAsync(buffer);
                    // The first read is taken to hold the whole request line, whose second token
                    // is the absolute-form target URI naming the origin's host and port.
                    var line = Encoding.ASCII.GetString(buffer, 0, read).Split("\r\n")[0];
                    Requests.Enqueue(line);
                    var target = new Uri(line.Split(' ')[1]);
                    using var origin = new TcpClient(target.Host, target.Port);
                    // The bytes already read are replayed to the origin first, then data is copied
                    // both ways until either direction ends.
                    await origin.GetStream().WriteAsync(buffer.AsMemory(0, read));
                    await Task.WhenAny(stream.CopyToAsync(origin.GetStream()), origin.GetStream().CopyToAsync(stream));
                });
            }
        });
    }

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    public ConcurrentQueue<string> Requests { get; } = new();

    public void Dispose() => _listener.Stop();
}
