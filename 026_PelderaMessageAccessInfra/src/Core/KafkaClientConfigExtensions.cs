/*
 * Copies the Kafka connection settings onto any Confluent.Kafka client config.
 */
using Confluent.Kafka;
using Peldera.Infra;
using Peldera.MessageAccessInfra.Configuration;

namespace Peldera.MessageAccessInfra.Core
{
    internal static class KafkaClientConfigExtensions
    {
        public static void Configure(this ClientConfig clientConfig, IKafkaConnectionConfiguration configuration)
        {
            Ensure.NotNull(nameof(configuration), configuration);

            clientConfig.BootstrapServers = configuration.KafkaBootstrapServers;

            // Protocol and mechanism names are parsed case-sensitively with Enum.Parse, which
            // throws on a name the enum lacks. When the setting is null, the library default
            // stays.
            if (configuration.KafkaSecurityProtocol != null)
                clientConfig.SecurityProtocol =
                    Enum.Parse<SecurityProtocol>(configuration.KafkaSecurityProtocol);

            if (configuration.KafkaSaslMechanism != null)
                clientConfig.SaslMechanism = Enum.Parse<SaslMechanism>(configuration.KafkaSaslMechanism);


            // Credentials and client ID are assigned even when null, replacing any earlier value.
            clientConfig.SaslUsername = configuration.KafkaSaslUsername;
            clientConfig.SaslPassword = configuration.KafkaSaslPassword;
            clientConfig.ClientId = configuration.ClientId;
        }
    }
}
