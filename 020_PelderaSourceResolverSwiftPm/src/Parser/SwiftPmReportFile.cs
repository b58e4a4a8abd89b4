/*
 * Node of the dependency tree read from the command's JSON report; each entry nests its own
 * dependencies recursively.
 */
using System;
using System.Runtime.Serialization;

namespace Peldera.SourceResolver.SwiftPm.Parser;

public sealed class SwiftPmReportFile
{
    [DataMember(Name = "name")]
    public string Name { get; set; }

    [DataMember(Name = "url")]
    public string Url { get; set; }

    [DataMember(Name = "version")]
    public string Version { get; set; }

    [DataMember(Name = "path")]
    public string Path { get; set; }

    [DataMember(Name = "dependencies")]
    public SwiftPmReportFile[] Dependencies { get; set; }

    /// <summary>
    /// Set by the parser on top-level entries only; nested entries stay false.
    /// </summary>
    public bool IsDirect { get; set; }
}
