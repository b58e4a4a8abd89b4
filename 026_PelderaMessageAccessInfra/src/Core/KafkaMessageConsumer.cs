/*
 * Reads JSON messages from one Kafka topic, deserializes each as a Message and hands it to the
 * OnNewMessage callback. StartAsync repeatedly runs a consume loop and waits five seconds after
 * each return, so a failure in connecting or consuming is logged and the loop is retried with the
 * same consumer. Offsets are stored by hand after each handled message and committed by the
 * client's automatic commit. A message therefore counts as consumed once its handler has run,
 * whether the handler succeeded or threw. Each message whose handler returns normally also sends a
 * size metric tagged with its correlation data.
 */
using Confluent.Kafka;
using Humanizer;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Metrics.Extensions;
using Peldera.MessageAccessInfra.Abstractions;
using Peldera.MessageAccessInfra.Configuration;
using Peldera.MessageAccessInfra.Core;
using Newtonsoft.Json;
using Serilog.Context;

namespace Peldera.MessageAccessInfra.Core;

public sealed class KafkaMessageConsumer : IMessageConsumer, IDisposable
{
    private readonly ConsumerConfig _consumerConfig;
    private IConsumer<Null, string> _consumer;
    private readonly IExtendedLogger _logger;

    public string Topic { get; set; }

    public KafkaMessageConsumer(
        IKafkaConnectionConfiguration kafkaConnectionConfiguration,
        IMessageConsumerConfiguration configuration,
        IExtendedLogger logger)
    {
        Ensure.NotNull(nameof(configuration), configuration);
        Ensure.NotNullOrWhitespace(nameof(kafkaConnectionConfiguration.KafkaBootstrapServers),
            kafkaConnectionConfiguration.KafkaBootstrapServers);
        Ensure.NotNullOrWhitespace(nameof(configuration.SourceTopic), configuration.SourceTopic);
        _logger = logger;
        // Automatic offset storing is off while automatic commit is on, so only offsets passed to
        // StoreOffset get committed. A group with no committed offset starts at the earliest
        // message.
        _consumerConfig = new ConsumerConfig()
        {
            GroupId = configuration.ConsumingGroup,
            MaxPollIntervalMs = configuration.MaxPollInterval,
            AutoOffsetReset = AutoOffsetReset.Earliest,
            EnableAutoCommit = true,
            EnableAutoOffsetStore = false,

        };
        
        _consumerConfig.Configure(kafkaConnectionConfiguration);
        Topic = configuration.SourceTopic;
        _logger.Debug("KafkaMessageConsumer Connecting to " + kafkaConnectionConfiguration.KafkaBootstrapServers);
    }

    /// <summary>
    /// Accepts a ready consumer, which ConsumeMessagesAsync then uses instead of building one from
    /// the config.
    /// </summary>
    public KafkaMessageConsumer(
        IKafkaConnectionConfiguration kafkaConnectionConfiguration,
        IMessageConsumerConfiguration configuration,
        IExtendedLogger logger,IConsumer<Null,string> consumer)
    {
        Ensure.NotNull(nameof(configuration), configuration);
        Ensure.NotNullOrWhitespace(nameof(kafkaConnectionConfiguration.KafkaBootstrapServers),
            kafkaConnectionConfiguration.KafkaBootstrapServers);
        Ensure.NotNullOrWhitespace(nameof(configuration.SourceTopic), configuration.SourceTopic);
        _logger = logger;
        _consumerConfig = new ConsumerConfig()
        {
            GroupId = configuration.ConsumingGroup,
            MaxPollIntervalMs = configuration.MaxPollInterval,
            AutoOffsetReset = AutoOffsetReset.Earliest,
            EnableAutoCommit = true,
            EnableAutoOffsetStore = false,

        };
        
        _consumerConfig.Configure(kafkaConnectionConfiguration);
        _consumer = consumer;
        Topic = configuration.SourceTopic;
        _logger.Debug("KafkaMessageConsumer Connecting to " + kafkaConnectionConfiguration.KafkaBootstrapServers);
    }

    public async Task StartAsync(CancellationToken cancellationToken = default)
    {
        await Peldera.Infra.TaskExtensions.Run(async () =>
        {
            while (true)
            {
                await ConsumeMessagesAsync(cancellationToken);
                // Task.Delay throws once the token is cancelled, and that exception is what ends
                // this loop.
                await Task.Delay(5.Seconds(), cancellationToken);
            }
            // ReSharper disable once FunctionNeverReturns
        });
        
    }

    public Action<Message> OnNewMessage { get; set; }

    private Task ConsumeMessagesAsync(CancellationToken cancellationToken)
    {
        try
        {
            // The consumer is built once and reused on later passes, and each pass subscribes
            // again to Topic.
            _consumer ??= new ConsumerBuilder<Null, string>(_consumerConfig).SetErrorHandler(ErrorHandler).Build();
            _logger.Info($"{nameof(KafkaMessageConsumer)}::{nameof(KafkaMessageConsumer.ConsumeMessagesAsync)} Connected To Kafka!");
            _logger.Debug($"{nameof(KafkaMessageConsumer)}::{nameof(KafkaMessageConsumer.ConsumeMessagesAsync)} Connecting to topic {Topic}!");
            _consumer.Subscribe(Topic);
            while (!cancellationToken.IsCancellationRequested)
            {
                // Consume blocks until a message arrives and throws when the token is cancelled.
                // The outer catch logs that, and the method returns.
                var consumeResult = _consumer.Consume(cancellationToken);
                if (consumeResult != null)
                {
                    
                    try
                    {
                        var message = JsonConvert.DeserializeObject<Message>(consumeResult.Message.Value);
                        // Messages sent without correlation get a fresh ID here, which the
                        // settable CorrelationInfo property on Message allows.
                        message.CorrelationInfo ??= new CorrelationInfo(Guid.NewGuid());
                        // Every log written in the rest of this block, including handler errors,
                        // carries the message's CorrelationId.
                        using var ctx1 = LogContext.PushProperty("CorrelationId", message.CorrelationInfo?.CorrelationId);
                        try
                        {
                            OnNewMessage?.Invoke(message);
                            // The metric is sent only after the handler returns normally. Its size
                            // counts two bytes per character of the JSON string, so a
                            // 100-character payload is reported as 200 bytes.
                            _logger.BuildMetric("KafkaMessageConsumerMessageSize")
                                .WithDimension("topic", Topic)
                                .WithDimension("CorrelationId", message.CorrelationInfo?.CorrelationId.ToString())
                                .WithDimension("SentFrom", message.CorrelationInfo?.SentFrom)
                                .WithDimension("CreatedAt", message.CorrelationInfo?.CreatedAt.ToString("g"))
                                .WithBytesValue(Convert.ToDouble(consumeResult.Message.Value.Length * 2)).Send();
                            
                        }
                        catch (Exception ex)
                        {
                            _logger.Error("Error occurred when handling message",ex,new{jsonConsumed = consumeResult.Message?.Value});
                        }
                        finally
                        {
                            // The offset is stored in finally, so a handler exception still moves
                            // the group past this message. A message that fails to deserialize
                            // skips this step and is logged by the catch below.
                            _consumer.StoreOffset(consumeResult);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Warning($"Failed reading message {consumeResult}",ex);
                    }
                }
            
            
            }
        }
        catch (Exception ex)
        {
            _logger.Error("Error occurred when connecting to Kafka",ex);
        }

        // The loop runs synchronously, so the returned task is already complete.
        return Task.FromResult(0);
    }

    private void ErrorHandler(IConsumer<Null, string> arg1, Error error)
    {
        _logger.Error($"Error in kafka: {error.Reason} | {error.Code} | IsBrokerError:{error.IsBrokerError} | IsFatal:{error.IsFatal}");
    }

    public void Dispose()
    {
        _consumer?.Dispose();
    }

}

/// <summary>
/// The explicit property replaces the init-only positional one so the consumer can fill in missing
/// correlation.
/// </summary>
public record Message(object Item, string ItemSha256, string Target,string Key, CorrelationInfo? CorrelationInfo)
{
    public CorrelationInfo? CorrelationInfo { get; set; } = CorrelationInfo;
}
