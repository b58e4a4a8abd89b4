/*
 * Builds an Autofac container from RdsRegistrar with a configuration record and checks that both
 * the configuration and one shared PackagesContext resolve from it. The first test uses the
 * in-memory provider; the second, run only when a MariaDB connection is set, uses the MySQL
 * provider against a fresh schema. The context takes its options from the configuration through
 * CreateBuilderOptions, so nothing else has to be registered.
 */
using System.ComponentModel.DataAnnotations;
using Autofac;
using Microsoft.EntityFrameworkCore;
using Peldera.Collectors.Configurations;
using Peldera.Collectors.Database;
using Xunit;
using Options = Peldera.Collectors.Database.DbContextOptionsBuilderExtensions;

namespace Security.Tests.Libraries;

/// <summary>
/// 004 RdsRegistrar: registers the configuration and a single DbContext, in memory or against MariaDB.
/// </summary>
public sealed class CollectorsRdsRegistrarTests
{
    private sealed record Credentials(string Username, string Password) : IRdsCredentials;

    private sealed record RdsConfiguration(string Host, string DefaultSchema, bool UseInMemoryDatabase,
        IRdsCredentials Credentials) : IRdsAccessConfiguration;

    public sealed class Package
    {
        [Key, MaxLength(100)] public string Name { get; set; }
        public string Version { get; set; }
    }

    /// <summary>
    /// Options come only from the configuration, so the provider chosen follows the
    /// UseInMemoryDatabase flag.
    /// </summary>
    public sealed class PackagesContext(IRdsAccessConfiguration configuration)
        : DbContext(Options.CreateBuilderOptions(configuration))
    {
        public DbSet<Package> Packages => Set<Package>();
    }

    private static IContainer Build(IRdsAccessConfiguration configuration)
    {
        var builder = new ContainerBuilder();
        builder.RegisterModule(new RdsRegistrar<PackagesContext>(configuration));
        return builder.Build();
    }

    [Fact]
    public async Task RegistersOneInMemoryContext()
    {
        // Host, schema and credentials are null, so the in-memory flag alone has to be enough to
        // build the context.
        var configuration = new RdsConfiguration(null, null, true, null);
        using var container = Build(configuration);

        Assert.Same(configuration, container.Resolve<IRdsAccessConfiguration>());
        var context = container.Resolve<PackagesContext>();
        // Two resolutions give the same instance, so the registrar makes the context single per
        // container.
        Assert.Same(context, container.Resolve<PackagesContext>());
        Assert.Equal("Microsoft.EntityFrameworkCore.InMemory", context.Database.ProviderName);

        context.Packages.Add(new Package { Name = $"left-pad-{Guid.NewGuid()}", Version = "1.3.0" });
        Assert.Equal(1, await context.SaveChangesAsync());
    }

    [MariaDbFact]
    public async Task RegistersAMariaDbContext()
    {
        var settings = MariaDb.Settings;
        var configuration = new RdsConfiguration(settings.Server, MariaDb.NewSchemaName("h004"), false,
            new Credentials(settings.UserID, settings.Password));

        // The row is written through one container and read through a second one, so the read has
        // to reach the server rather than an entity still tracked in memory.
        using (var container = Build(configuration))
        {
            var context = container.Resolve<PackagesContext>();
            Assert.Equal("Pomelo.EntityFrameworkCore.MySql", context.Database.ProviderName);
            await context.Database.EnsureCreatedAsync();
            context.Packages.Add(new Package { Name = "left-pad", Version = "1.3.0" });
            await context.SaveChangesAsync();
        }

        using (var container = Build(configuration))
        {
            var context = container.Resolve<PackagesContext>();
            try
            {
                var stored = await context.Packages.SingleAsync();
                Assert.Equal(("left-pad", "1.3.0"), (stored.Name, stored.Version));
            }
            finally
            {
                // The schema is dropped in finally, so even a failed check leaves no database
                // behind on the server.
                await context.Database.EnsureDeletedAsync();
            }
        }
    }
}
