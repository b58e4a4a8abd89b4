using System.Threading;

namespace Peldera.SourceResolver.Infrastructure.ScanConfiguration;

public sealed class CancellationTokenProvider : ICancellationTokenProvider
{
    private readonly AsyncLocal<CancellationToken> _scanCancellationToken;

    public CancellationTokenProvider()
    {
        _scanCancellationToken = new AsyncLocal<CancellationToken>();
    }

    /// <summary>
    /// Zero means no timeout and a negative value cancels at once; otherwise seconds become milliseconds, so values above int.MaxValue /
    /// 1000 overflow.
    /// </summary>
    public void SetScanCancellationToken(int scanTimeoutInSeconds)
    {
        // The source is never disposed or kept; its timer cancels the token after the delay.
        _scanCancellationToken.Value = scanTimeoutInSeconds == 0
            ? CancellationToken.None
            : scanTimeoutInSeconds < 0
                ? new CancellationToken(true)
                : new CancellationTokenSource(scanTimeoutInSeconds * 1000).Token;
    }

    public CancellationToken GetScanCancellationToken()
    {
        return _scanCancellationToken.Value;
    }
}
