/*
 * Declares database access settings: host, default schema, an in-memory database switch, and a
 * username-and-password pair.
 */
namespace Peldera.Collectors.Configurations
{
    public interface IRdsAccessConfiguration
    {
        string Host { get; }

        string DefaultSchema { get; }

        bool UseInMemoryDatabase { get; }

        IRdsCredentials Credentials { get; }
    }

    public interface IRdsCredentials
    {
        string Username { get; }

        string Password { get; }
    }
}
