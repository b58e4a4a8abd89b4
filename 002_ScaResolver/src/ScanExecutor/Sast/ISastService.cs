/*
 * Runs a SAST scan of a path and returns a string. It can also toggle exploitable path for an SCA
 * project.
 */
using System;
using System.Threading.Tasks;


namespace ScaResolver.ScanExecutor.Sast;

public interface ISastService
{
    /// <summary>
    /// When scaProjectId is omitted, it defaults to Guid.Empty.
    /// </summary>
    Task<string> ScanSastScanAsync(SastScanArguments arguments, string scanPath, Guid scaProjectId = default);

    Task ToggleExploitablePath(Guid scaProjectId, bool enableExploitablePath);
}
