/*
 * A unit of asynchronous work paired with a time interval.
 */
namespace Peldera.Infra;

public interface IRecurrentWorker
{
    TimeSpan WorkInterval { get; }
    Task WorkAsync();
}
