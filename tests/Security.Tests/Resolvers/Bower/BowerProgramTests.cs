using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Security.Tests.Resolvers.Shared;
using Xunit;

namespace Security.Tests.Resolvers.Bower;

/// <summary>
/// The Bower registry stand-in (stubs/BowerRegistry, BowerRegistry.dll beside the tests) serving
/// local git repositories: lib-a (v1.0.0, v1.2.0) and lib-b (v2.0.0, which needs lib-a ~1.2.0).
/// </summary>
public sealed class BowerRegistryFixture : IDisposable
{
    private readonly Process _server;

    public BowerRegistryFixture()
    {
        Repos = ProgramRunner.NewFolder();
        Tag("lib-a", "1.0.0", "");
        Tag("lib-a", "1.2.0", "");
        Tag("lib-b", "2.0.0", "\"lib-a\": \"~1.2.0\"");

        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Url = $"http://127.0.0.1:{port}";

        _server = Process.Start(new ProcessStartInfo("dotnet")
        {
            ArgumentList = { Path.Combine(AppContext.BaseDirectory, "BowerRegistry.dll"), "--urls", Url, "--Repos", Repos },
            RedirectStandardOutput = true,
            RedirectStandardError = true
        })!;
        _server.OutputDataReceived += (_, _) => { };
        _server.ErrorDataReceived += (_, _) => { };
        _server.BeginOutputReadLine();
        _server.BeginErrorReadLine();

        for (var deadline = DateTime.UtcNow.AddSeconds(30); ; Thread.Sleep(200))
        {
            try
            {
                using var client = new TcpClient("127.0.0.1", port);
                break;
            }
            catch (SocketException) when (DateTime.UtcNow < deadline && !_server.HasExited)
            {
            }
        }
    }

    public string Url { get; }

    public string Repos { get; }

    private void Tag(string name, string version, string dependencies)
    {
        var repo = Path.Combine(Repos, name);
        ResolverHost.Write(repo, "bower.json", $$"""{ "name": "{{name}}", "version": "{{version}}", "dependencies": { {{dependencies}} } }""");
        if (!Directory.Exists(Path.Combine(repo, ".git")))
        {
            Git(repo, "init", "-q");
        }

        Git(repo, "add", "-A");
        Git(repo, "-c", "user.name=test", "-c", "user.email=test@example.com", "commit", "-q", "-m", version);
        Git(repo, "tag", "v" + version);
    }

    private static void Git(string folder, params string[] arguments)
    {
        var start = new ProcessStartInfo("git") { WorkingDirectory = folder, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var argument in arguments)
        {
            start.ArgumentList.Add(argument);
        }

        using var process = Process.Start(start)!;
        var error = process.StandardError.ReadToEndAsync();
        process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.True(process.ExitCode == 0, error.Result);
    }

    public void Dispose()
    {
        _server.Kill(true);
        _server.Dispose();
    }
}

/// <summary>Needs bower on the PATH (npm install -g bower) and git.</summary>
public sealed class BowerProgramTests(BowerRegistryFixture registry) : IClassFixture<BowerRegistryFixture>
{
    private readonly string _folder = ProgramRunner.NewFolder();

    [Fact]
    public void Program_ResolvesThroughTheRegistry_AndRestoresTheBowerrc()
    {
        var bowerrc = $$"""{ "registry": "{{registry.Url}}" }""";
        ResolverHost.Write(_folder, ".bowerrc", bowerrc);
        ResolverHost.Write(_folder, "bower.json",
            """{ "name": "app", "dependencies": { "lib-b": "2.0.0" }, "devDependencies": { "lib-a": "1.0.0" } }""");

        // The parameters are passed on to every bower command; --allow-root lets bower run as root.
        var results = ResolverHost.RunProgram(_folder, null, "--bower-parameters=--allow-root");

        var bower = results["bower.json"];
        Assert.Equal("FullResults", bower.Status);
        Assert.Equal(["lib-a:1.0.0 direct dev []", "lib-a:1.2.0 []", "lib-b:2.0.0 direct [lib-a:1.2.0]"], bower.Dependencies);
        Assert.Equal(bowerrc, File.ReadAllText(Path.Combine(_folder, ".bowerrc")));
    }

    [Fact]
    public void Program_ReportsADependencyThatDoesNotExist()
    {
        ResolverHost.Write(_folder, ".bowerrc", $$"""{ "registry": "{{registry.Url}}" }""");
        ResolverHost.Write(_folder, "bower.json", """{ "name": "app", "dependencies": { "lib-a": "1.0.0", "no-such-lib": "1.0.0" } }""");

        var results = ResolverHost.RunProgram(_folder, null, "--bower-parameters=--allow-root");

        Assert.Equal("FailedToResolve", results["bower.json"].Status);
        Assert.Empty(results["bower.json"].Dependencies);
    }
}
