/*
 * Stores the current scan arguments in an AsyncLocal, so each async flow sees the value set in it
 * or inherited from its caller, and null before any set. Arguments go through Sanitizers before
 * being stored, so readers get the sanitized result.
 */
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.Utils;

namespace Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

public sealed class ScanArgumentsProvider : IScanArgumentsProvider
{
    private readonly AsyncLocal<IScanArguments?> _scanArguments;
    private readonly IExtendedLogger _logger;

    public ScanArgumentsProvider(IExtendedLogger logger)
    {
        _scanArguments = new AsyncLocal<IScanArguments?>();
        _logger = logger;
    }

    public void SetScanArguments(IScanArguments scanArguments)
    {
        _scanArguments.Value = Sanitizers.SanitizeScanArguments(scanArguments, _logger);
    }
    
    public IScanArguments? GetScanArguments()
    {
        return _scanArguments.Value;
    }
}
