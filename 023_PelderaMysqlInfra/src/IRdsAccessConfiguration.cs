/*
 * MySQL connection settings, read by MySqlDbContextConfigurator to build the connection string.
 */
using System.ComponentModel;

namespace Peldera.MysqlInfra
{
    public interface IRdsAccessConfiguration
    {
        string User { get; }

        string Password { get; }

        string Host { get; }

        string DefaultSchema { get; }
        
        /// <summary>
        /// With -1 the connection pool keeps the driver's default size.
        /// </summary>
        [DefaultValue(-1)]
        int DbConnectionPoolSize { get; set; }
    }
}
