/*
 * Copies a correlation's ID, creation time and sender, and stamps the local time it was stored,
 * which CorrelationManager uses for eviction.
 */
namespace Peldera.MessageAccessInfra.Core;

public sealed class CorrelationConcurrentInfo : CorrelationInfo
{
    public DateTimeOffset InsertedAt { get; set; }

    public CorrelationConcurrentInfo(CorrelationInfo correlationInfo) : base(correlationInfo.CorrelationId,
        correlationInfo.CreatedAt, correlationInfo.SentFrom)
    {
        InsertedAt = DateTimeOffset.Now;
    }
}
