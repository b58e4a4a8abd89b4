/*
 * Checks whether sbt is available for a project and runs sbt commands in a folder.
 */
using System.Threading.Tasks;

namespace Peldera.SourceResolver.Sbt.Services;

public interface ISbtCommandExecutor
{
    Task<bool> IsInstalled(string projectDir);
    Task<string> ExecuteCommand(string dirPath, string sbtCommand, string additionalParameters);
}
