/*
 * Builds a MySQL connection string from the access configuration and applies it to the options
 * builder, fixing the server version at 8.0.
 */
using Microsoft.EntityFrameworkCore;
using MySql.Data.MySqlClient;

namespace Peldera.MysqlInfra
{
    public sealed class MySqlDbContextConfigurator : IDbContextConfigurator
    {
        public void Configure(DbContextOptionsBuilder builder, IRdsAccessConfiguration configuration)
        {
            var connectionStringBuilder = new MySqlConnectionStringBuilder
            {
                Server = configuration.Host,
                Database = configuration.DefaultSchema,
                UserID = configuration.User,
                Password = configuration.Password,
            };

            // -1 leaves the driver's default pool size in place; any other value becomes the
            // maximum pool size.
            if (configuration.DbConnectionPoolSize != -1)
                connectionStringBuilder.MaximumPoolSize = (uint)configuration.DbConnectionPoolSize;

            builder.UseMySql(connectionStringBuilder.ToString(), new MySqlServerVersion(new Version(8, 0)));
        }
    }
}
