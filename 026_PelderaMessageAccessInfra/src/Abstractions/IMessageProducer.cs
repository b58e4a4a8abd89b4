using Peldera.MessageAccessInfra.Core;

namespace Peldera.MessageAccessInfra.Abstractions;

/// <summary>
/// The sending side MessageBuilder works through; KafkaMessageProducer is the Kafka implementation.
/// </summary>
public interface IMessageProducer
{
    ICorrelationManager CorrelationManager { get; }

    /// <summary>
    /// Sends the message to the topic, or to the producer's default topic when topic is null.
    /// </summary>
    Task ProduceAsync(string topic, Message message, CancellationToken cancellationToken);

    /// <summary>
    /// Uploads the file to the bucket and returns its key there.
    /// </summary>
    Task<string> UploadToBucketAsync(string path, CancellationToken cancellationToken);
}
