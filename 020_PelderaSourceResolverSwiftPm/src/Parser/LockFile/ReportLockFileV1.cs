/*
 * Format 1 lock file; a null pin list becomes an empty one.
 */
using System.Collections.Generic;

namespace Peldera.SourceResolver.SwiftPm.Parser.LockFile;

public sealed class ReportLockFileV1 : ReportLockFile
{
    public ReportLockFileV1(IEnumerable<ReportLockFilePinV1> pins = null)
    {
        Pins = pins ?? new List<ReportLockFilePinV1>();
    }
}
