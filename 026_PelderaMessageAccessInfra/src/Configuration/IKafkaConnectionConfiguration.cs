namespace Peldera.MessageAccessInfra.Configuration;

/// <summary>
/// KafkaSecurityProtocol and KafkaSaslMechanism hold Confluent.Kafka enum names (e.g. "SaslSsl", "Plain").
/// </summary>
public interface IKafkaConnectionConfiguration
{
    string KafkaBootstrapServers { get; }

    string KafkaSecurityProtocol { get; }

    string KafkaSaslMechanism { get; }

    string KafkaSaslUsername { get; }

    string KafkaSaslPassword { get; }

    string ClientId { get; }
}
