/*
 * Stands in for the Z.EntityFramework.Extensions package (paid, not served here): bulk operation
 * options, with only what Peldera.MysqlInfra uses.
 */
namespace Z.BulkOperations
{
    public class BulkOperation
    {
        /// <summary>On insert, rows whose primary key already exists in the table are skipped.</summary>
        public bool InsertIfNotExists { get; set; }
    }

    public class BulkOperation<T> : BulkOperation
    {
    }
}
