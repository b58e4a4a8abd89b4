using MySql.Data.MySqlClient;
using Xunit;

namespace Security.Tests.Libraries;

/// <summary>
/// MariaDB for the 004 and 023 tests: MYSQL_TEST_CONNECTION holds a connection string to a server on the
/// default port (e.g. "Server=127.0.0.1;User ID=root;Password=…"); each test makes its own database.
/// </summary>
internal static class MariaDb
{
    public static string Connection => Environment.GetEnvironmentVariable("MYSQL_TEST_CONNECTION");

    public static bool Available => !string.IsNullOrWhiteSpace(Connection);

    public static MySqlConnectionStringBuilder Settings => new(Connection);

    public static string NewSchemaName(string prefix) => $"{prefix}_{Guid.NewGuid():N}"[..24];
}

/// <summary>A fact that is reported as skipped when MYSQL_TEST_CONNECTION is not set.</summary>
public sealed class MariaDbFactAttribute : FactAttribute
{
    public MariaDbFactAttribute()
    {
        if (!MariaDb.Available)
            Skip = "MYSQL_TEST_CONNECTION is not set";
    }
}
