using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Peldera.Infra;
using Peldera.MessageAccessInfra.Core;

namespace Peldera.MessageAccessInfra.Abstractions;

/// <summary>
/// Collects item, correlation, topic and target, then builds a Message and hands it to the producer.
/// The correlation is the one the manager holds for the correlation item (a new one when none is
/// set), stamped with this service's name.
/// </summary>
public sealed class MessageBuilder
{
    private readonly IMessageProducer _producer;
    private object _item;
    private bool _isPath;
    private object _correlationItem;
    private string _topic;
    private string _target;

    public MessageBuilder(IMessageProducer producer)
    {
        Ensure.NotNull(nameof(producer), producer);
        _producer = producer;
    }

    public void SetItem(object item)
    {
        _item = item;
        _isPath = false;
    }

    public void SetItem(string path)
    {
        _item = path;
        _isPath = true;
    }

    public void SetCorrelationInfo(object correlationItem) => _correlationItem = correlationItem;

    public void SetCustomTopic(string topic) => _topic = topic;

    public void SetTarget(string target) => _target = target;

    public bool IsPath() => _isPath;

    public Message Build()
    {
        string json = JsonConvert.SerializeObject(_item);
        return new Message(_item, GetSha256(Encoding.UTF8.GetBytes(json)), _target, null, GetCorrelationInfo());
    }

    public async Task BuildAndSendAsync(CancellationToken cancellationToken)
    {
        await _producer.ProduceAsync(_topic, Build(), cancellationToken);
    }

    public async Task BuildAndSendToBucketAsync(CancellationToken cancellationToken)
    {
        var path = (string)_item;
        string key = await _producer.UploadToBucketAsync(path, cancellationToken);
        byte[] content = await File.ReadAllBytesAsync(path, cancellationToken);

        await _producer.ProduceAsync(_topic, new Message(null, GetSha256(content), _target, key, GetCorrelationInfo()),
            cancellationToken);
    }

    private CorrelationInfo GetCorrelationInfo()
    {
        CorrelationInfo found = _correlationItem is null
            ? _producer.CorrelationManager.GetCorrelation()
            : _producer.CorrelationManager.GetCorrelation(_correlationItem);

        // A copy, so the entry the manager holds keeps the sender it was received from.
        return _producer.CorrelationManager.SetServiceName(
            new CorrelationInfo(found.CorrelationId, found.CreatedAt, found.SentFrom));
    }

    private static string GetSha256(byte[] content) => Convert.ToBase64String(SHA256.HashData(content));
}
