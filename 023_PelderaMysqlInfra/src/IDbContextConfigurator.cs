/*
 * Applies database access settings to an Entity Framework options builder.
 */
using Microsoft.EntityFrameworkCore;

namespace Peldera.MysqlInfra
{
    public interface IDbContextConfigurator
    {
        void Configure(DbContextOptionsBuilder builder, IRdsAccessConfiguration configuration);
    }
}
