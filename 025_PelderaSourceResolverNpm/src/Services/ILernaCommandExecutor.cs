/*
 * Declares a Lerna presence check and a bootstrap run in a working folder.
 */
using System.Threading.Tasks;

namespace Peldera.SourceResolver.Npm.Services
{
    public interface ILernaCommandExecutor
    {
        Task<bool> IsInstalled();
        Task RunBootstrapCommand(string workingDirectory, bool useHoistFlag);
    }
}
