/*
 * Builds Entity Framework Core options for either an in-memory store or a MySQL server described
 * by an IRdsAccessConfiguration. Also supplies an Autofac module that registers that configuration
 * together with one shared instance of T. The options builder and the module are independent: the
 * module never calls the builder.
 */
using Autofac;
using Module = Autofac.Module;
using Peldera.Collectors.Configurations;
using Peldera.Infra;
using Microsoft.EntityFrameworkCore;
using MySql.Data.MySqlClient;

namespace Peldera.Collectors.Database;

public static class DbContextOptionsBuilderExtensions
{
    /// <summary>
    /// When UseInMemoryDatabase is set, returns in-memory options and ignores host, credentials and
    /// the retry flag. Otherwise returns MySQL options, retrying transient failures only when
    /// enableRetryOnFailure is true.
    /// </summary>
    public static DbContextOptions CreateBuilderOptions(
        IRdsAccessConfiguration rdsAccessConfiguration,
        bool enableRetryOnFailure = false)
    {
        var builder = new DbContextOptionsBuilder();

        if (rdsAccessConfiguration.UseInMemoryDatabase)
            ConfigureInMemory(builder);
        else
            Configure(builder, rdsAccessConfiguration, enableRetryOnFailure);
        
        return builder.Options;
    }

    private static void Configure(
        DbContextOptionsBuilder builder,
        IRdsAccessConfiguration rdsAccessConfiguration,
        bool enableRetryOnFailure = false)
    {
        // Host, schema and credentials are copied into the connection string; Credentials must be
        // non-null here or this throws.
        var mySqlConnectionStringBuilder = new MySqlConnectionStringBuilder
        {
            Server = rdsAccessConfiguration.Host,
            Database = rdsAccessConfiguration.DefaultSchema,
            UserID = rdsAccessConfiguration.Credentials.Username,
            Password = rdsAccessConfiguration.Credentials.Password
        };

        // No-tracking is set only in the MySQL branch, so in-memory options keep the default
        // tracking behaviour.
        builder.UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking);

        // The server version is fixed at 8.0 rather than detected, so building the options opens
        // no connection.
        if (enableRetryOnFailure)
            builder.UseMySql(mySqlConnectionStringBuilder.ToString(), // Create a MySQL connection string, based on the builder
                new MySqlServerVersion(new Version(8, 0)), options => { options.EnableRetryOnFailure(); });
        else
            builder.UseMySql(mySqlConnectionStringBuilder.ToString(), new MySqlServerVersion(new Version(8, 0)));
    }
    
    private static void ConfigureInMemory(
        DbContextOptionsBuilder builder)
    {
        // Contexts that use this fixed store name share the same in-memory data.
        builder.UseInMemoryDatabase("InMemoryDatabase");
    }
}

/// <summary>
/// An Autofac module that registers the given configuration instance as IRdsAccessConfiguration and
/// T as a singleton, so every resolution of T in the container returns the same object.
/// </summary>
public sealed class RdsRegistrar<T> : Module
{
    private readonly IRdsAccessConfiguration _rdsAccessConfiguration;

    public RdsRegistrar(IRdsAccessConfiguration rdsAccessConfiguration)
    {
        _rdsAccessConfiguration = rdsAccessConfiguration;
    }

    protected override void Load(ContainerBuilder builder)
    {
        Ensure.NotNull(nameof(builder), builder);

        builder.RegisterInstance(_rdsAccessConfiguration)
            .As<IRdsAccessConfiguration>();
        builder.RegisterType<T>()
            .SingleInstance();
    }
}
