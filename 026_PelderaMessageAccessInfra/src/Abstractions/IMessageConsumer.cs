/*
 * A disposable consumer bound to one topic, with a settable callback for new messages.
 */
using Peldera.MessageAccessInfra.Core;

namespace Peldera.MessageAccessInfra.Abstractions;

public interface IMessageConsumer : IDisposable
{
    string Topic { get; }

    Action<Message> OnNewMessage { get; set; }

    Task StartAsync(CancellationToken cancellationToken = default);
}
