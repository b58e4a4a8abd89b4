/*
 * Holds a temporary access key, secret and session token with an optional expiry. It turns them
 * into SDK session credentials only while that expiry is still in the future. A null expiry, as in
 * the None value built by the private constructor, makes the session count as inactive.
 */
using Amazon.Runtime;

namespace Peldera.SourceResolver.Infrastructure.S3Storage;

public sealed class AmazonAuthenticatedSessionWrapper
{
    public AmazonAuthenticatedSessionWrapper(
        string accessKeyId,
        string sessionToken,
        string secretAccessKey,
        DateTime? expirationDate)
    {
        AccessKeyId = accessKeyId;
        SessionToken = sessionToken;
        SecretAccessKey = secretAccessKey;
        ExpirationDate = expirationDate;
    }

    private AmazonAuthenticatedSessionWrapper()
    {
    }

    public string AccessKeyId { get; }
    public string SessionToken { get; }
    public string SecretAccessKey { get; }
    public DateTime? ExpirationDate { get; }

    /// <summary>
    /// Each read builds a new instance whose fields are all null.
    /// </summary>
    internal static AmazonAuthenticatedSessionWrapper None => new();

    public SessionAWSCredentials ToSessionAwsCredentials()
    {
        return IsSessionActive()
            ? new SessionAWSCredentials(AccessKeyId, SecretAccessKey, SessionToken)
            : throw new InvalidOperationException("Can't create credentials for an inactive session");
    }

    public bool IsSessionActive()
    {
        return ExpirationDate.HasValue && ExpirationDate.Value > DateTime.UtcNow;
    }
}
