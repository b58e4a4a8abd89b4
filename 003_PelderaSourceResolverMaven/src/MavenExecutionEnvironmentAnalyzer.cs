/*
 * Reports the Maven execution environment, and logs its addition, when any given path names a
 * pom.xml file compared case-insensitively; otherwise it yields an empty sequence.
 */
namespace Peldera.SourceResolver.Maven;

[ExcludeFromCodeCoverage]
internal sealed class MavenExecutionEnvironmentAnalyzer : IExecutionEnvironmentAnalyzer
{
    private readonly IExtendedLogger _logger;

    public MavenExecutionEnvironmentAnalyzer(IExtendedLogger logger)
    {
        _logger = logger;
    }

    public Task<IEnumerable<ExecutionEnvironment>> GetExecutionEnvironment(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        if (GetManifests(relativeFilePaths).Any())
        {
            _logger.ExecutionEnvironmentAdded(ExecutionEnvironment.Maven);
            return Task.FromResult(ExecutionEnvironment.Maven.ToSingleItemArray().AsEnumerable());
        }

        return Enumerable.Empty<ExecutionEnvironment>().ToTask();
    }

    private static IEnumerable<string> GetManifests(IEnumerable<string> relativeFilePaths)
    {
        // Only the last path segment is compared, so "a/POM.XML" matches but "pom.xml.bak" does
        // not.
        return relativeFilePaths.Where(filePath => Path.GetFileName(filePath).EqualsIgnoreCase("pom.xml"));
    }
}
