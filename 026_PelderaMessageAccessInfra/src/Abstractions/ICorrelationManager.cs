/*
 * Stores and looks up correlation info by item or string key; MessageBuilder uses the no-argument
 * lookup when no correlation item is set and stamps each outgoing copy through SetServiceName.
 */
using Peldera.MessageAccessInfra.Core;

namespace Peldera.MessageAccessInfra.Abstractions;

public interface ICorrelationManager
{
    Task SetCorrelation(string item, CorrelationInfo value);

    Task SetCorrelation<T>(T item, CorrelationInfo value);

    CorrelationInfo GetCorrelation(string sha512);

    CorrelationInfo GetCorrelation<T>(T item);

    CorrelationInfo GetCorrelation();

    CorrelationInfo SetServiceName(CorrelationInfo correlation);
}
