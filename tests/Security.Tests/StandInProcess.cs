/*
 * Starts a service DLL from the test output folder with dotnet on a free loopback port, waits
 * until that port accepts a TCP connection, and kills the process tree on Dispose. Url is set
 * before the process starts and is passed to it as --urls.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Security.Tests;

/// <summary>
/// A stand-in service (CloudService.dll, SastServer.dll, … copied beside the tests) started with
/// `dotnet` on a free 127.0.0.1 port, ready once its port accepts connections; stopped on Dispose.
/// </summary>
public sealed class StandInProcess : IDisposable
{
    private readonly Process _process;

    public StandInProcess(string dll, params string[] settings)
    {
        // Binding to port 0 lets the OS pick a free port, which is read back and released so the
        // service can bind it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Url = $"http://127.0.0.1:{port}";

        var startInfo = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, dll), "--urls", Url }.Concat(settings))
        {
            startInfo.ArgumentList.Add(arg);
        }
        _process = Process.Start(startInfo)!;
        // Empty handlers with asynchronous reads drain the redirected streams, so a full pipe
        // buffer cannot block the child.
        _process.OutputDataReceived += (_, _) => { };
        _process.ErrorDataReceived += (_, _) => { };
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();

        // Retries every 200 ms; once 30 seconds pass or the process exits, the filter stops
        // catching and the SocketException leaves the constructor.
        for (var deadline = DateTime.UtcNow.AddSeconds(30); ; Thread.Sleep(200))
        {
            try
            {
                using var client = new TcpClient("127.0.0.1", port);
                return;
            }
            catch (SocketException) when (DateTime.UtcNow < deadline && !_process.HasExited)
            {
            }
        }
    }

    public string Url { get; }

    public void Dispose()
    {
        // Kill(true) ends the whole process tree, not just the dotnet host.
        _process.Kill(true);
        _process.Dispose();
    }
}
