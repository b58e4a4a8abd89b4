/*
 * Stands in for the Z.EntityFramework.Extensions package (paid, not served here): BulkInsert,
 * BulkMerge, BulkUpdate and BulkSaveChanges done with plain EF Core. Like the package, each bulk
 * call writes at once and touches only the given entities, not their navigation graphs; rows are
 * matched by primary key.
 */
using Microsoft.EntityFrameworkCore;
using Z.BulkOperations;

namespace Z.EntityFramework.Extensions
{
    public static class LicenseManager
    {
        private static readonly Dictionary<string, string> Licenses = new();

        public static void AddLicense(string licenseName, string licenseKey)
        {
            lock (Licenses)
            {
                Licenses[licenseName] = licenseKey;
            }
        }
    }

    public static class DbContextBulkExtensions
    {
        public static async Task BulkInsertAsync<T>(this DbContext context, IEnumerable<T> entities,
            Action<BulkOperation<T>> options = null, CancellationToken cancellationToken = default) where T : class
        {
            var operation = CreateOperation(options);
            foreach (var entity in entities)
            {
                if (operation.InsertIfNotExists && await ExistsAsync(context, entity, cancellationToken))
                {
                    continue;
                }

                context.Entry(entity).State = EntityState.Added;
            }

            await context.SaveChangesAsync(cancellationToken);
        }

        public static async Task BulkMergeAsync<T>(this DbContext context, IEnumerable<T> entities,
            Action<BulkOperation<T>> options = null, CancellationToken cancellationToken = default) where T : class
        {
            CreateOperation(options);
            foreach (var entity in entities)
            {
                context.Entry(entity).State = await ExistsAsync(context, entity, cancellationToken)
                    ? EntityState.Modified
                    : EntityState.Added;
            }

            await context.SaveChangesAsync(cancellationToken);
        }

        public static async Task BulkUpdateAsync<T>(this DbContext context, IEnumerable<T> entities,
            Action<BulkOperation<T>> options = null, CancellationToken cancellationToken = default) where T : class
        {
            CreateOperation(options);
            // Only the rows that exist are updated; the rest are left alone.
            foreach (var entity in entities)
            {
                if (await ExistsAsync(context, entity, cancellationToken))
                {
                    context.Entry(entity).State = EntityState.Modified;
                }
            }

            await context.SaveChangesAsync(cancellationToken);
        }

        public static Task BulkSaveChangesAsync(this DbContext context, CancellationToken cancellationToken = default) =>
            context.SaveChangesAsync(cancellationToken);

        private static BulkOperation<T> CreateOperation<T>(Action<BulkOperation<T>> options)
        {
            var operation = new BulkOperation<T>();
            options?.Invoke(operation);
            return operation;
        }

        /// <summary>
        /// Looks the entity's primary key up in the table; a row found this way is detached again so
        /// the given instance can be tracked in its place. A key still at its CLR default (a value
        /// the database generates) counts as new.
        /// </summary>
        private static async Task<bool> ExistsAsync<T>(DbContext context, T entity, CancellationToken cancellationToken)
            where T : class
        {
            var primaryKey = context.Model.FindEntityType(typeof(T))?.FindPrimaryKey()
                             ?? throw new ArgumentException($"Entity type {typeof(T)} has no primary key");
            var entry = context.Entry(entity);
            var keyValues = primaryKey.Properties.Select(property => entry.Property(property.Name).CurrentValue).ToArray();
            if (keyValues.Any(value => value == null ||
                                       (value.GetType().IsValueType && value.Equals(Activator.CreateInstance(value.GetType())))))
            {
                return false;
            }

            var existing = await context.Set<T>().FindAsync(keyValues, cancellationToken);
            if (existing == null)
            {
                return false;
            }

            if (!ReferenceEquals(existing, entity))
            {
                context.Entry(existing).State = EntityState.Detached;
            }

            return true;
        }
    }
}
