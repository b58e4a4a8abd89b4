/*
 * Exercises the timed batch block and BatchRepository over a single Row table. It runs against a
 * per-test MariaDB schema when MYSQL_TEST_CONNECTION is set, and otherwise against a uniquely
 * named in-memory database. The constructor creates the tables before the repository is built, and
 * Dispose disposes the batch factory before deleting the database. The direct calls write at once;
 * the Batch variants queue rows into blocks that flush on the factory's one-second interval, so
 * those tests poll the table through StoredOnceFlushed. SameName is the duplicate rule throughout:
 * two rows match when their names match.
 */
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Peldera.Logging.Logger;
using Peldera.MysqlInfra;
using Xunit;

namespace Security.Tests.Libraries;

/// <summary>
/// 023: the timed batch block and BatchRepository, against MariaDB when MYSQL_TEST_CONNECTION is set,
/// else against the EF Core in-memory provider.
/// </summary>
public sealed class MysqlInfraTests : IDisposable
{
    public sealed class Row
    {
        [Key, MaxLength(100)] public string Name { get; set; }
        [Required, MaxLength(100)] public string Version { get; set; }
    }

    public sealed class RowsContext(DbContextOptions options) : DbContext(options)
    {
        public DbSet<Row> Rows => Set<Row>();
    }

    private sealed record RdsConfiguration(string User, string Password, string Host, string DefaultSchema)
        : IRdsAccessConfiguration
    {
        public int DbConnectionPoolSize { get; set; } = -1;
    }

    private sealed record BulkConfiguration(int DegreeOfParallelism, int BatchSize, int FlushIntervalInSeconds)
        : IBulkRepositoryConfiguration
    {
        public int Retries { get; set; } = 1;
    }

    private sealed record NoLicense(string Name, string Key) : IZlibLicense;

    private readonly DbContextOptions _options;
    /// <summary>
    /// Parallelism 1, batches of 100 and a one-second flush interval, so the few rows the tests
    /// queue are written by the timer rather than by filling a batch.
    /// </summary>
    private readonly TimeoutBatchBlockFactory _factory = new(new BulkConfiguration(1, 100, 1), CancellationToken.None);
    private readonly BatchRepository _repository;

    public MysqlInfraTests()
    {
        var builder = new DbContextOptionsBuilder();
        if (MariaDb.Available)
        {
            var settings = MariaDb.Settings;
            new MySqlDbContextConfigurator().Configure(builder,
                new RdsConfiguration(settings.UserID, settings.Password, settings.Server, MariaDb.NewSchemaName("h023")));
        }
        else
        {
            // A new name for each test keeps the in-memory stores of separate tests apart.
            builder.UseInMemoryDatabase(Guid.NewGuid().ToString());
        }

        _options = builder.Options;
        using (var context = NewContext())
            context.Database.EnsureCreated();

        // The repository receives NewContext as a delegate, so it makes its own contexts over the
        // same options the tests read with.
        _repository = new BatchRepository(_factory, NewContext, 1, LogManager.GetLogger(typeof(MysqlInfraTests)),
            new NoLicense(null, null));
    }

    public void Dispose()
    {
        _factory.Dispose();
        using var context = NewContext();
        context.Database.EnsureDeleted();
    }

    private RowsContext NewContext() => new(_options);

    private static bool SameName(Row row, IReadOnlyCollection<Row> kept) => kept.Any(k => k.Name == row.Name);

    private List<(string, string)> Stored()
    {
        using var context = NewContext();
        // AsEnumerable moves evaluation into memory before the tuple projection, and a fresh,
        // non-tracking context makes each call see the stored rows rather than cached entities.
        return context.Rows.AsNoTracking().OrderBy(r => r.Name).AsEnumerable().Select(r => (r.Name, r.Version)).ToList();
    }

    /// <summary>
    /// Waits up to ten seconds on a pool thread so the blocking TryTake does not hold the test's
    /// thread; a timeout yields null, which then fails the comparison.
    /// </summary>
    private static async Task<T[]> NextBatch<T>(BlockingCollection<T[]> batches) =>
        await Task.Run(() => batches.TryTake(out var batch, TimeSpan.FromSeconds(10)) ? batch : null);

    [Fact]
    public async Task BlockFlushesAFullBatchAtOnce()
    {
        var batches = new BlockingCollection<int[]>();
        // Batch size 3 with a five-minute timeout: the first three items leave at once as a full
        // batch, while item 4 waits on the timer and never arrives during the test.
        using var block = new TimeoutBatchActionBlock<int>(1, 3, TimeSpan.FromMinutes(5), batches.Add);

        foreach (int i in new[] { 1, 2, 3, 4 })
            await block.SendAsync(i);

        Assert.Equal(new[] { 1, 2, 3 }, await NextBatch(batches));
        Assert.Empty(batches);
    }

    [Fact]
    public async Task BlockFlushesAPartialBatchAfterTheTimeout()
    {
        var batches = new BlockingCollection<int[]>();
        using var block = new TimeoutBatchActionBlock<int>(1, 10, TimeSpan.FromMilliseconds(300), batches.Add);

        await block.SendAsync(1);
        await block.SendAsync(2);
        // Checked straight away, well inside the 300 ms timeout; only after the timeout do the two
        // items come out together as a partial batch.
        Assert.Empty(batches);

        Assert.Equal(new[] { 1, 2 }, await NextBatch(batches));
    }

    [Fact]
    public async Task InsertingTheSameRowsTwiceStoresThemOnce()
    {
        // Within one call the first of the duplicate names wins, so a keeps version 1; the second
        // call then finds a and b already stored and adds only c.
        await _repository.InsertIfNotExistAsync(new[] { new Row { Name = "a", Version = "1" }, new Row { Name = "b", Version = "1" },
            new Row { Name = "a", Version = "9" } }, SameName, 1);
        await _repository.InsertIfNotExistAsync(new[] { new Row { Name = "a", Version = "2" }, new Row { Name = "b", Version = "2" },
            new Row { Name = "c", Version = "1" } }, SameName, 1);

        Assert.Equal(new[] { ("a", "1"), ("b", "1"), ("c", "1") }, Stored());
    }

    /// <summary>The rows once the queued batches are written (within ten seconds).</summary>
    private async Task<List<(string, string)>> StoredOnceFlushed(params (string, string)[] expected)
    {
        // Polls up to 100 times at 100 ms, about ten seconds, and returns the rows either way so a
        // failed assertion shows what was actually stored.
        for (int i = 0; i < 100 && !Stored().SequenceEqual(expected); i++)
            await Task.Delay(100);

        return Stored();
    }

    [Fact]
    public async Task QueuedInsertsAreWrittenWhenTheFlushIntervalPasses()
    {
        await _repository.InsertBatchIfNotExistAsync(new Row { Name = "x", Version = "1" }, SameName);
        await _repository.InsertBatchIfNotExistAsync(new Row { Name = "y", Version = "1" }, SameName);

        Assert.Equal(new[] { ("x", "1"), ("y", "1") }, await StoredOnceFlushed(("x", "1"), ("y", "1")));
    }

    [Fact]
    public async Task EachBatchedOperationOfOneEntityTypeHasItsOwnBlock()
    {
        await _repository.InsertBatchIfNotExistAsync(new Row { Name = "x", Version = "1" }, SameName);
        Assert.Equal(new[] { ("x", "1") }, await StoredOnceFlushed(("x", "1")));

        // The upsert goes through a different block from the earlier insert and still lands,
        // replacing the version of the stored row.
        await _repository.UpsertBatchAsync(new Row { Name = "x", Version = "2" }, SameName, (left, right) => left.Version = right.Version);

        Assert.Equal(new[] { ("x", "2") }, await StoredOnceFlushed(("x", "2")));
    }

    [Fact]
    public async Task UpsertChangesExistingRowsAndAddsNewOnes()
    {
        await _repository.InsertIfNotExistAsync(new[] { new Row { Name = "a", Version = "1" } }, SameName, 1);

        // Of two rows with one key in the batch, the later one's values win.
        await _repository.UpsertAsync(new[] { new Row { Name = "a", Version = "5" }, new Row { Name = "d", Version = "1" }, new Row { Name = "a", Version = "6" } },
            SameName, (left, right) => left.Version = right.Version, 1);

        // a had version 1 and takes 6 from the later duplicate, while d is added as a new row.
        Assert.Equal(new[] { ("a", "6"), ("d", "1") }, Stored());
    }

    [Fact]
    public async Task UpdateChangesExistingRows()
    {
        await _repository.InsertIfNotExistAsync(new[] { new Row { Name = "a", Version = "1" }, new Row { Name = "b", Version = "1" } },
            SameName, 1);

        // A row missing from the table is left out; the rows that exist are still updated.
        await _repository.UpdateAsync(new[] { new Row { Name = "b", Version = "7" }, new Row { Name = "z", Version = "1" } }, SameName, 1);

        Assert.Equal(new[] { ("a", "1"), ("b", "7") }, Stored());
    }

    [Fact]
    public async Task ARowTheTableRejectsIsDroppedAfterItsRetries()
    {
        // Version is required: the write fails, is retried once after the fixed pause, then given up.
        await _repository.InsertIfNotExistAsync(new[] { new Row { Name = "bad", Version = null } }, SameName, 1);
        Assert.Empty(Stored());

        // The dropped row does not stop later writes through the same repository.
        await _repository.InsertIfNotExistAsync(new[] { new Row { Name = "good", Version = "1" } }, SameName, 1);
        Assert.Equal(new[] { ("good", "1") }, Stored());
    }
}
