/*
 * Builds short random identifiers shaped like xxxx-xxxx-xx from lowercase letters and digits. Each
 * character is drawn on its own from the shared random source.
 */
namespace Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;

public static class InternalExecutionIdGenerator
{
    public static string GenerateInternalExecutionId()
    {
        return $"{GenerateUniqueSuffix(4)}-{GenerateUniqueSuffix(4)}-{GenerateUniqueSuffix(2)}";
    }

    private static string GenerateUniqueSuffix(int length = 4)
    {
        return new string(
            Enumerable.Range(0, length)
                .Select(_ =>
                {
                    var chars = Random.Shared.Next(36);
                    // Values 0 to 25 map to 'a' to 'z', and 26 to 35 map to '0' to '9'; for
                    // example, 27 gives '1'.
                    return (char)(chars < 26 ? 'a' + chars : '0' + chars - 26);
                })
                .ToArray()
        );
    }
}
