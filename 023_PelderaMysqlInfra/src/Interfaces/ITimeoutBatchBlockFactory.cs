/*
 * Sends one item into a batching block whose callback receives each collected batch.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Peldera.MysqlInfra.Interfaces
{
    public interface ITimeoutBatchBlockFactory
    {
        Task SendAsync<T>(T data, Action<IReadOnlyCollection<T>> bulkInsert) where T : class;
    }
}
