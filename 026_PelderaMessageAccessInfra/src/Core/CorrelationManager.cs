/*
 * Keeps a bounded in-memory map from SHA-512 hashes of items to their correlation info, so a
 * correlation stored with an item can be found later from an equal item. Items are hashed either
 * as raw strings or as their Json.NET serialization, so a lookup must use the same form as the
 * store. Each store is followed by a pruning pass, serialized by a semaphore, that drops the
 * oldest entry at 5000 entries and any entry at least seven days old.
 */
using System.Collections.Concurrent;
using System.Text;
using Peldera.MessageAccessInfra.Abstractions;
using Peldera.MessageAccessInfra.Configuration;
using Peldera.MessageAccessInfra.Core;
using Newtonsoft.Json;
using System.Security.Cryptography;
using Peldera.Infra;

namespace Peldera.MessageAccessInfra.Core;

public sealed class CorrelationManager : ICorrelationManager
{
    public readonly ConcurrentDictionary<string, CorrelationConcurrentInfo> Correlations;

    private readonly IMessageConfiguration _messageConfiguration;
    private readonly SemaphoreSlim _semaphore;
    public CorrelationManager(IMessageConfiguration messageConfiguration)
    {
        Correlations = new ConcurrentDictionary<string, CorrelationConcurrentInfo>();
        _semaphore = new SemaphoreSlim(1);
        _messageConfiguration = messageConfiguration;
    }

    public async Task SetCorrelation(string item, CorrelationInfo value)
    {
        // TryAdd keeps the first entry for a key, so storing again for an equal item leaves the
        // original correlation in place.
        Correlations.TryAdd(GetSha512(item), new CorrelationConcurrentInfo(value));
        await RemoveLast();
    }

    public async Task SetCorrelation<T>(T item, CorrelationInfo value)
    {
        Correlations.TryAdd(GetSha512(JsonConvert.SerializeObject(item)), new CorrelationConcurrentInfo(value));
        await RemoveLast();
    }

    /// <summary>
    /// The argument must already be the Base64 SHA-512 key. A miss yields a new CorrelationInfo
    /// with an empty ID instead of null.
    /// </summary>
    public CorrelationInfo GetCorrelation(string sha512)
    {
        return !Correlations.TryGetValue(sha512, out var correlationInfo)
            ? new CorrelationInfo()
            : correlationInfo;
    }

    public CorrelationInfo GetCorrelation<T>(T item)
    {
        string hash = GetSha512(JsonConvert.SerializeObject(item));
        return !Correlations.TryGetValue(hash, out var correlationInfo) ? new CorrelationInfo(): correlationInfo;
    }

    /// <summary>
    /// Starts a new correlation with a fresh ID and this service's name as sender.
    /// </summary>
    public CorrelationInfo GetCorrelation()
    {
        return new CorrelationInfo(Guid.NewGuid(), _messageConfiguration.ServiceName);
    }

    public CorrelationInfo SetServiceName(CorrelationInfo correlation)
    {
        correlation.SetSentFrom(_messageConfiguration.ServiceName);
        return correlation;
    }

    private async Task RemoveLast()
    {
        try
        {
            await _semaphore.WaitAsync();
            // The check runs after the add, so a store that brings the count to 5000 evicts the
            // entry with the oldest InsertedAt and leaves 4999.
            if (Correlations.Count >= 5000)
            {
                var first = Correlations.OrderBy(x => x.Value.InsertedAt).First();
                Correlations.Remove(first.Key, out var _);
            }

            foreach (var item in Correlations.Where(x => (DateTimeOffset.Now - x.Value.InsertedAt).TotalDays >= 7))
            {
                Correlations.Remove(item.Key, out var _);
            }
        }
        finally
        {
            _semaphore.Release();
        }
    }

    private static string GetSha512(string text)
    {
        // Null or whitespace text maps to an empty key, so all such items share one entry.
        if (string.IsNullOrWhiteSpace(text))
        {
            return string.Empty;
        }

        var hashValue = Sha512(text);
        return Convert.ToBase64String(hashValue);
    }
    private static byte[] Sha512(byte[] input)
    {
        Ensure.NotNull(nameof(input), input);

        using var hash = SHA512.Create();
        return hash.ComputeHash(input);
    }
    private static byte[] Sha512(string text)
    {
        Ensure.NotNull(nameof(text), text);

        // UTF-8 encoding keeps non-ASCII characters distinct and matches ASCII bytes for ASCII text.
        return Sha512(Encoding.UTF8.GetBytes(text));
    }
}
