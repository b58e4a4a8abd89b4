using System.Threading;

namespace Peldera.SourceResolver.Infrastructure.ScanConfiguration
{
    /// <summary>
    /// Supplies the scan-wide cancellation token. Set it before it is read, since consumers such as
    /// the downloader read it once.
    /// </summary>
    public interface ICancellationTokenProvider
    {
        /// <summary>
        /// Create a cancellation token for the current scan: if configured via <paramref name="scanTimeoutInSeconds"/>, the token will be cancelled upon expiration of scan timeout
        /// In addition, there is a fallback to OS process tree killer, which should trigger process kill via <see cref="ProcessTreeKillerHostedService"/>
        /// </summary>
        /// <param name="scanTimeoutInSeconds">If less than 0 then immediately cancel the token, if 0 then do not cancel the token until fallback to OS process tree killer, if greater than 0 then cancel the token after elapsed duration</param>
        void SetScanCancellationToken(int scanTimeoutInSeconds);

        CancellationToken GetScanCancellationToken();
    }
}
