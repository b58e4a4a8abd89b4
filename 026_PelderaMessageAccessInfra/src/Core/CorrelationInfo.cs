/*
 * Holds the correlation ID, creation time and sending service that travel with a message. Every
 * constructor except the three-argument one stamps the current local time as the creation time.
 */
namespace Peldera.MessageAccessInfra.Core;

public class CorrelationInfo
{
    public Guid CorrelationId { get; set; }

    public DateTimeOffset CreatedAt { get; set; }

    public string SentFrom { get; set; }

    public CorrelationInfo()
    {
        CorrelationId = Guid.Empty;
        CreatedAt = DateTimeOffset.Now;
        SentFrom = string.Empty;
    }
    public CorrelationInfo(Guid correlationId)
    {
        CorrelationId = correlationId;
        CreatedAt = DateTimeOffset.Now;
        SentFrom = string.Empty;
    }

    public CorrelationInfo(Guid correlationId, string sentFrom)
    {
        CorrelationId = correlationId;
        CreatedAt = DateTimeOffset.Now;
        SentFrom = sentFrom;
    }
    public CorrelationInfo(Guid correlationId,DateTimeOffset createdAt, string sentFrom)
    {
        CorrelationId = correlationId;
        CreatedAt = createdAt;
        SentFrom = sentFrom;
    }

    /// <summary>
    /// Lets CorrelationManager overwrite the sender with its own service name on an existing
    /// instance.
    /// </summary>
    public void SetSentFrom(string sentFrom)
    {
        SentFrom = sentFrom;
    }
}
