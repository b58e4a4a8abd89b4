/*
 * Declares operations to check that the ant command runs and to run an Ant target that writes Ivy
 * reports.
 */
namespace Peldera.SourceResolver.Ivy.CommandExecutor;

public interface IIvyCommandExecutor
{
    Task<bool> IsIvyAvailable();
    Task GenerateReportFiles(string workingDirectory, string buildFileRelativePath);
    Task GenerateReportFiles(string workingDirectory, string buildFileRelativePath, string reportGenerationTargetName);
}
