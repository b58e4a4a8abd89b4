/*
 * Base for a parsed lock file; the attached converter picks the concrete format subclass when it
 * is deserialized.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Peldera.SourceResolver.SwiftPm.Parser.LockFile;

[JsonConverter(typeof(ReportLockFileConverter))]
public abstract class ReportLockFile
{
    public int Version { get; set; }
    public IEnumerable<IReportLockFilePin> Pins { get; set; }
}
