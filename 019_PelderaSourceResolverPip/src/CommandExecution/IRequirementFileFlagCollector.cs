/*
 * Contract for collecting pip flags from requirements lines and rendering them as one options
 * string.
 */
using System.Threading.Tasks;

namespace Peldera.SourceResolver.Pip.CommandExecution
{
    internal interface IRequirementFileFlagCollector
    {
        string GetOptions();
        Task UpdateIndexOptions(string requirementLine);
        void UpdateGeneralOptions(string requirementLine);
        Task UpdateInstallOptions(string directoryName, string requirementLine);
    }
}
