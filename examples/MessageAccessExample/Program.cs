// 026 Peldera.MessageAccessInfra: keeps the correlation of a received item and builds the answer to it.
// Sending needs a Kafka broker: set KAFKA_BOOTSTRAP_SERVERS (and optionally KAFKA_TOPIC) to send it
// through KafkaMessageProducer; without it the built message is only printed.
using Newtonsoft.Json;
using Peldera.Logging.Logger;
using Peldera.MessageAccessInfra.Abstractions;
using Peldera.MessageAccessInfra.Configuration;
using Peldera.MessageAccessInfra.Core;
using Peldera.MessageAccessInfra.Extensions;

// The CorrelationManager is built first and holds the correlation recorded for the anonymous
// received object. That same instance is handed to whichever producer is chosen. That producer
// builds a reply whose correlation is taken from the received object, and the reply targets
// "reports". The built message is printed as indented JSON before SendAsync runs. The choice
// depends only on KAFKA_BOOTSTRAP_SERVERS. When it is unset, PrintOnly is used, and its
// ProduceAsync just prints a notice.
var correlations = new CorrelationManager(new Service("message-example"));

var received = new { Project = "demo", File = "package.json" };
// The same received instance is passed later to GetCorrelation and SetCorrelationFrom.
await correlations.SetCorrelation(received, new CorrelationInfo(Guid.NewGuid(), "scanner"));
Console.WriteLine($"received correlation: {correlations.GetCorrelation(received).CorrelationId}");

string servers = Environment.GetEnvironmentVariable("KAFKA_BOOTSTRAP_SERVERS");
// Only a missing variable selects PrintOnly; a variable set to an empty string is not null and
// still selects KafkaMessageProducer.
IMessageProducer producer = servers is null
    ? new PrintOnly(correlations)
    : new KafkaMessageProducer(new Kafka(servers), correlations, LogManager.GetLogger(typeof(Program)),
        Environment.GetEnvironmentVariable("KAFKA_TOPIC") ?? "resolution-results");

// The reply's correlation comes from the received object, not from the new payload.
MessageBuilder message = producer.BuildMessage((object)new { Packages = 42 })
    .SetCorrelationFrom(received)
    .SetMessageTarget("reports");

Console.WriteLine(JsonConvert.SerializeObject(message.Build(), Formatting.Indented));
await message.SendAsync(CancellationToken.None);
(producer as IDisposable)?.Dispose();

sealed record Service(string ServiceName) : IMessageConfiguration;

/// <summary>
/// Only the bootstrap servers come from the environment; every security and SASL setting stays
/// null, and the client id defaults to "message-example".
/// </summary>
sealed record Kafka(string KafkaBootstrapServers, string KafkaSecurityProtocol = null, string KafkaSaslMechanism = null,
    string KafkaSaslUsername = null, string KafkaSaslPassword = null, string ClientId = "message-example")
    : IKafkaConnectionConfiguration;

sealed class PrintOnly(ICorrelationManager correlationManager) : IMessageProducer
{
    public ICorrelationManager CorrelationManager { get; } = correlationManager;

    public Task ProduceAsync(string topic, Message message, CancellationToken cancellationToken)
    {
        Console.WriteLine("No KAFKA_BOOTSTRAP_SERVERS: a Kafka broker is needed to send, so nothing was sent.");
        return Task.CompletedTask;
    }

    /// <summary>
    /// Any call throws NotSupportedException; nothing in this program calls it directly.
    /// </summary>
    public Task<string> UploadToBucketAsync(string path, CancellationToken cancellationToken) =>
        throw new NotSupportedException("No bucket storage in this example.");
}
