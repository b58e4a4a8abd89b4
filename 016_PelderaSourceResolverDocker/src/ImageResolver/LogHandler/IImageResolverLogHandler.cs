using System.Threading.Tasks;

namespace Peldera.SourceResolver.Docker.ImageResolver.LogHandler;

/// <summary>
/// Represents ImageResolver log handler service.
/// </summary>
public interface IImageResolverLogHandler
{
    /// <summary>
    /// Collect CLI log and dump files after execution.
    /// </summary>
    /// <param name="logsDirectory">Relevant directory to iterate</param>
    /// <param name="processOutput">The process output log</param>
    Task CollectLogFiles(string logsDirectory, string processOutput);
}
