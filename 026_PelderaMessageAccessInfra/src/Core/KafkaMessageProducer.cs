/*
 * Serialises each Message to JSON and writes it without a key to the given or default topic; Kafka
 * delivery failures are logged and rethrown as MessageAccessException. UploadToBucketAsync stores
 * a local file under a fresh key through the optional storage client, and MessageBuilder then
 * sends a message that points to that key instead of carrying the item. Dispose flushes queued
 * messages before releasing the Kafka producer, so the producer must not be used after that.
 */
using Confluent.Kafka;
using Newtonsoft.Json;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.MessageAccessInfra.Abstractions;
using Peldera.MessageAccessInfra.Configuration;
using Peldera.MessageAccessInfra.Exceptions;

namespace Peldera.MessageAccessInfra.Core;

/// <summary>
/// Sends each Message as JSON (the form KafkaMessageConsumer reads) through a Confluent.Kafka producer;
/// bucket items are uploaded through the storage client first.
/// </summary>
public sealed class KafkaMessageProducer : IMessageProducer, IDisposable
{
    /// <summary>
    /// Keyless producer of string values; each value is one serialised Message.
    /// </summary>
    private readonly IProducer<Null, string> _producer;
    private readonly string _defaultTopic;
    private readonly IStorageServiceClient _storageServiceClient;
    private readonly IExtendedLogger _logger;

    public ICorrelationManager CorrelationManager { get; }

    public KafkaMessageProducer(
        IKafkaConnectionConfiguration kafkaConnectionConfiguration,
        ICorrelationManager correlationManager,
        IExtendedLogger logger,
        string defaultTopic = null,
        IStorageServiceClient storageServiceClient = null)
    {
        Ensure.NotNull(nameof(correlationManager), correlationManager);
        // Only the bootstrap servers are checked; a null configuration object fails on this line
        // with a NullReferenceException, and the logger is not checked at all.
        Ensure.NotNullOrWhitespace(nameof(kafkaConnectionConfiguration.KafkaBootstrapServers),
            kafkaConnectionConfiguration.KafkaBootstrapServers);

        var producerConfig = new ProducerConfig();
        producerConfig.Configure(kafkaConnectionConfiguration);

        _producer = new ProducerBuilder<Null, string>(producerConfig).Build();
        _defaultTopic = defaultTopic;
        _storageServiceClient = storageServiceClient;
        _logger = logger;
        CorrelationManager = correlationManager;
    }

    public async Task ProduceAsync(string topic, Message message, CancellationToken cancellationToken)
    {
        // An explicit topic wins and only null falls back to the default, so an empty string is
        // not replaced; a blank result either way throws before anything is sent.
        topic ??= _defaultTopic;
        if (string.IsNullOrWhiteSpace(topic))
            throw new MessageAccessException("No topic was set for the message.");

        try
        {
            await _producer.ProduceAsync(topic, new Message<Null, string> { Value = JsonConvert.SerializeObject(message) },
                cancellationToken);
        }
        catch (ProduceException<Null, string> ex)
        {
            _logger.Error($"Failed sending a message to {topic}", ex);
            throw new MessageAccessException($"Failed sending a message to {topic}", ex);
        }
    }

    public async Task<string> UploadToBucketAsync(string path, CancellationToken cancellationToken)
    {
        // Without a storage client given at construction, bucket sends always fail here.
        if (_storageServiceClient is null)
            throw new MessageAccessException("No bucket storage was given to the producer.");

        if (!File.Exists(path))
            throw new MessageAccessException(MessageAccessError.InvalidPath, $"The file {path} does not exist.");

        // The GUID folder keeps uploads of files with the same name apart, for example
        // "<guid>/scan.json" for two different scan.json files.
        string key = $"{Guid.NewGuid()}/{Path.GetFileName(path)}";
        await using FileStream content = File.OpenRead(path);
        await _storageServiceClient.UploadFileAsync(content, key);

        return key;
    }

    public void Dispose()
    {
        // Waits up to ten seconds for queued messages to be delivered before the producer is
        // disposed.
        _producer?.Flush(TimeSpan.FromSeconds(10));
        _producer?.Dispose();
    }
}
