namespace ImageResolver.Domain.Models;

/// <summary>
/// Files already found by the caller. A null Dockerfile or settings list makes the resolver search
/// the project folder itself.
/// </summary>
public class InputFilesToScan
{
    public IEnumerable<string> AnalyzedDockerfiles { get; set; }
    public IEnumerable<string> AnalyzedSettingsFiles { get; set; }
    public IEnumerable<string> AnalyzeDockerComposeFiles { get; set; }
    public IEnumerable<string> AnalyzeHelmFiles { get; set; }
}
