/*
 * Checks CorrelationManager and the message builder without Kafka, with a RecordingProducer
 * capturing what the builder would send. Correlations are stored under the Base64 SHA-512 of a
 * string item or of an object's JSON. They expire after a week and their number is capped. xUnit
 * creates the class for each test, so every test gets a new manager for the service name
 * "resolver", and the count test starts from an empty table.
 */
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Peldera.MessageAccessInfra.Abstractions;
using Peldera.MessageAccessInfra.Configuration;
using Peldera.MessageAccessInfra.Core;
using Peldera.MessageAccessInfra.Exceptions;
using Peldera.MessageAccessInfra.Extensions;
using Xunit;

namespace Security.Tests.Libraries;

/// <summary>
/// 026 without a broker: CorrelationManager and the building of messages (a recording producer stands
/// where Kafka would be).
/// </summary>
public sealed class MessageAccessTests
{
    private sealed record MessageConfiguration(string ServiceName) : IMessageConfiguration;

    /// <summary>
    /// Records each produced message with its topic instead of sending it, and answers an upload
    /// with a bucket key built from the file name, without reading the file.
    /// </summary>
    private sealed class RecordingProducer(ICorrelationManager correlationManager) : IMessageProducer
    {
        public List<(string Topic, Message Message)> Sent { get; } = new();

        public ICorrelationManager CorrelationManager { get; } = correlationManager;

        public Task ProduceAsync(string topic, Message message, CancellationToken cancellationToken)
        {
            Sent.Add((topic, message));
            return Task.CompletedTask;
        }

        public Task<string> UploadToBucketAsync(string path, CancellationToken cancellationToken) =>
            Task.FromResult("bucket/" + Path.GetFileName(path));
    }

    /// <summary>
    /// Rebuilds the key form the manager is expected to use: SHA-512 of the ASCII bytes, encoded as
    /// Base64.
    /// </summary>
    private static string Sha512(string text) => Convert.ToBase64String(SHA512.HashData(Encoding.ASCII.GetBytes(text)));

    private readonly CorrelationManager _manager = new(new MessageConfiguration("resolver"));

    [Fact]
    public async Task KeepsCorrelationsByTheSha512OfTheItem()
    {
        var first = new CorrelationInfo(Guid.NewGuid(), "scanner");
        await _manager.SetCorrelation("package.json", first);
        // A second correlation for the same item does not replace the first one, as the next
        // assertion shows.
        await _manager.SetCorrelation("package.json", new CorrelationInfo(Guid.NewGuid()));

        Assert.Equal(first.CorrelationId, _manager.GetCorrelation(Sha512("package.json")).CorrelationId);
        // An unknown key gives back an entry whose id is Guid.Empty instead of throwing.
        Assert.Equal(Guid.Empty, _manager.GetCorrelation(Sha512("other")).CorrelationId);

        var item = new { Name = "left-pad", Version = "1.3.0" };
        var second = new CorrelationInfo(Guid.NewGuid());
        await _manager.SetCorrelation(item, second);
        // A separately built object with the same values finds the entry, because the key is the
        // hash of its JSON and not its reference.
        Assert.Equal(second.CorrelationId, _manager.GetCorrelation(new { Name = "left-pad", Version = "1.3.0" }).CorrelationId);
        Assert.Equal(second.CorrelationId, _manager.GetCorrelation(Sha512(JsonConvert.SerializeObject(item))).CorrelationId);

        CorrelationInfo fresh = _manager.GetCorrelation();
        Assert.NotEqual(Guid.Empty, fresh.CorrelationId);
        Assert.Equal("resolver", fresh.SentFrom);
    }

    [Fact]
    public async Task ExpiresEntriesOlderThanAWeekAndDropsTheOldestAt5000()
    {
        await _manager.SetCorrelation("old", new CorrelationInfo(Guid.NewGuid()));
        // Back-dates the entry by eight days; the next insert is what sweeps it away.
        _manager.Correlations[Sha512("old")].InsertedAt = DateTimeOffset.Now.AddDays(-8);

        await _manager.SetCorrelation("new", new CorrelationInfo(Guid.NewGuid()));
        Assert.False(_manager.Correlations.ContainsKey(Sha512("old")));
        Assert.True(_manager.Correlations.ContainsKey(Sha512("new")));

        // Filled directly, oldest first; the insert that reaches 5000 entries drops the oldest one.
        for (int i = _manager.Correlations.Count; i < 4999; i++)
            _manager.Correlations[$"key-{i}"] = new CorrelationConcurrentInfo(new CorrelationInfo(Guid.NewGuid()))
                { InsertedAt = DateTimeOffset.Now.AddDays(-1).AddSeconds(i) };
        // Before this call the table holds "new" plus key-1 to key-4998, which is 4999 entries;
        // this insert reaches 5000, so the oldest one, key-1, is dropped and the count stays at
        // 4999.
        await _manager.SetCorrelation("latest", new CorrelationInfo(Guid.NewGuid()));

        Assert.Equal(4999, _manager.Correlations.Count);
        Assert.False(_manager.Correlations.ContainsKey("key-1"));
        Assert.True(_manager.Correlations.ContainsKey(Sha512("latest")));
    }

    [Fact]
    public async Task BuildsAMessageWithTheCorrelationOfTheItemItAnswers()
    {
        var received = new { Name = "left-pad" };
        var incoming = new CorrelationInfo(Guid.NewGuid(), "scanner");
        await _manager.SetCorrelation(received, incoming);
        var producer = new RecordingProducer(_manager);

        // SetCorrelationFrom takes the correlation id from the answered item's entry, while the
        // message's SentFrom becomes this service's name; the stored entry keeps "scanner".
        await producer.BuildMessage((object)new { Result = "ok" })
            .SetCorrelationFrom(received).SetTopic("results").SetMessageTarget("reports")
            .SendAsync(CancellationToken.None);

        var (topic, message) = Assert.Single(producer.Sent);
        Assert.Equal(("results", "reports"), (topic, message.Target));
        Assert.Equal(incoming.CorrelationId, message.CorrelationInfo.CorrelationId);
        Assert.Equal("resolver", message.CorrelationInfo.SentFrom);
        Assert.Equal("scanner", _manager.GetCorrelation(received).SentFrom);
        // ItemSha256 is the Base64 SHA-256 of the item's JSON encoded as UTF-8.
        Assert.Equal(Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes("{\"Result\":\"ok\"}"))), message.ItemSha256);
    }

    [Fact]
    public async Task OnlyAPathGoesToTheBucket()
    {
        var producer = new RecordingProducer(_manager);
        // An item that is not a path is refused with InvalidPath before anything is produced.
        var error = await Assert.ThrowsAsync<MessageAccessException>(() =>
            producer.BuildMessage((object)42).SendToBucketAsync(CancellationToken.None));
        Assert.Equal(MessageAccessError.InvalidPath, error.ErrorCode);
        Assert.Empty(producer.Sent);

        string path = Path.GetTempFileName();
        try
        {
            await File.WriteAllTextAsync(path, "content");
            await producer.BuildMessage(path).SendToBucketAsync(CancellationToken.None);
            var (_, message) = Assert.Single(producer.Sent);
            // The message carries the key returned by the upload and has no item body.
            Assert.Equal("bucket/" + Path.GetFileName(path), message.Key);
            Assert.Null(message.Item);
        }
        finally
        {
            File.Delete(path);
        }
    }
}
