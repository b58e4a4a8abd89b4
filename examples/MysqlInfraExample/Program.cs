// 023 Peldera.MysqlInfra: BatchRepository against MariaDB/MySQL. Connection from MYSQL_HOST, MYSQL_USER,
// MYSQL_PASSWORD and MYSQL_DATABASE (created and dropped here; default "mysqlinfra_example").
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Peldera.Logging.Logger;
using Peldera.MysqlInfra;

// A database is created from the PackagesContext model. Package rows keyed by Name then go through
// BatchRepository in three calls. The first inserts two packages, the second tries a duplicate
// name, and the third upserts one existing and one new name. The table is printed sorted by name,
// and the database is dropped. The repository gets the newContext delegate rather than one
// context, so it opens its own contexts from the shared options.
string Env(string name, string fallback) => Environment.GetEnvironmentVariable(name) ?? fallback;
var rds = new Rds(Env("MYSQL_USER", "root"), Env("MYSQL_PASSWORD", ""), Env("MYSQL_HOST", "127.0.0.1"),
    Env("MYSQL_DATABASE", "mysqlinfra_example"));

var optionsBuilder = new DbContextOptionsBuilder();
// Configure fills optionsBuilder from the Rds settings; every context made by newContext reuses
// these same options.
new MySqlDbContextConfigurator().Configure(optionsBuilder, rds);
Func<DbContext> newContext = () => new PackagesContext(optionsBuilder.Options);
// EnsureCreated creates the database and the Package table from the model when the database does
// not exist yet.
using (var context = newContext()) context.Database.EnsureCreated();

// The Bulk defaults give one degree of parallelism, batches of 100, a flush every second and 3
// retries.
using var factory = new TimeoutBatchBlockFactory(new Bulk(), CancellationToken.None);
var repository = new BatchRepository(factory, newContext, 3, LogManager.GetLogger(typeof(Program)), new NoLicense());
// True when any package in the given collection has the candidate's Name, the same column that is
// the table's key.
Func<Package, IReadOnlyCollection<Package>, bool> sameName = (p, kept) => kept.Any(k => k.Name == p.Name);

await repository.InsertIfNotExistAsync([new Package("left-pad", "1.3.0"), new Package("lodash", "4.17.21")], sameName, 3);
await repository.InsertIfNotExistAsync([new Package("left-pad", "9.9.9")], sameName, 3); // already there: skipped
// The update action is empty.
await repository.UpsertAsync([new Package("lodash", "4.17.22"), new Package("react", "18.3.1")], sameName, (_, _) => { }, 3);

using (var context = newContext())
{
    foreach (var package in context.Set<Package>().AsNoTracking().OrderBy(p => p.Name))
        Console.WriteLine($"{package.Name} {package.Version}");
    // Dropping the database at the end lets the next run start again from EnsureCreated.
    context.Database.EnsureDeleted();
}

/// <summary>
/// [Key] makes Name the primary key, and MaxLength(100) bounds that column's length.
/// </summary>
public sealed record Package([property: Key, MaxLength(100)] string Name, string Version);

public sealed class PackagesContext(DbContextOptions options) : DbContext(options)
{
    protected override void OnModelCreating(ModelBuilder modelBuilder) => modelBuilder.Entity<Package>();
}

sealed record Rds(string User, string Password, string Host, string DefaultSchema) : IRdsAccessConfiguration
{
    public int DbConnectionPoolSize { get; set; } = -1;
}

sealed record Bulk(int DegreeOfParallelism = 1, int BatchSize = 100, int FlushIntervalInSeconds = 1) : IBulkRepositoryConfiguration
{
    public int Retries { get; set; } = 3;
}

sealed record NoLicense(string Name = null, string Key = null) : IZlibLicense;
