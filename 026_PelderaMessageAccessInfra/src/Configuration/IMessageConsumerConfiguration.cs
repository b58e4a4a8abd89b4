namespace Peldera.MessageAccessInfra.Configuration;

public interface IMessageConsumerConfiguration
{
    string SourceTopic { get; }

    string ConsumingGroup { get; }

    /// <summary>
    /// In milliseconds (Kafka's max.poll.interval.ms).
    /// </summary>
    int MaxPollInterval { get; }
}
