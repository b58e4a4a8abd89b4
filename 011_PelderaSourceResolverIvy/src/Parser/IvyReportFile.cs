/*
 * XmlSerializer model of an Ivy XML report: the ivy-report root holds info about the resolved
 * project and a dependencies list of modules. Each module has revision elements that carry
 * eviction state, licenses and the callers that pulled that revision in. Only the mapped elements
 * and attributes are read; XmlSerializer ignores the rest by default. Every member is a nullable
 * string or array, so an absent attribute or element stays null.
 */
using System.Xml.Serialization;

namespace Peldera.SourceResolver.Ivy.Parser;

[XmlRoot(ElementName = "ivy-report")]
public sealed class IvyReportFile
{
    [XmlElement(ElementName = "info")]
    public InfoIvyReport? Info { get; set; }

    [XmlElement(ElementName = "dependencies")]
    public DependenciesIvyReport? Dependencies { get; set; }
}

public sealed class InfoIvyReport
{
    [XmlAttribute(AttributeName = "organisation")]
    public string? Organisation { get; set; }

    [XmlAttribute(AttributeName = "module")]
    public string? Module { get; set; }

    [XmlAttribute(AttributeName = "revision")]
    public string? Revision { get; set; }
}

public sealed class DependenciesIvyReport
{
    /// <summary>
    /// Repeated module elements with no wrapper element map straight into this array; a report with
    /// no module elements leaves it null.
    /// </summary>
    [XmlElement(ElementName = "module")]
    public ModuleIvyReport[]? Modules { get; set; }
}

public sealed class ModuleIvyReport
{
    [XmlAttribute(AttributeName = "organisation")]
    public string? Organisation { get; set; }

    [XmlAttribute(AttributeName = "name")]
    public string? Name { get; set; }

    [XmlElement(ElementName = "revision")]
    public RevisionIvyReport[]? Revisions { get; set; }
}

public sealed class RevisionIvyReport
{
    [XmlAttribute(AttributeName = "name")]
    public string? Name { get; set; }

    /// <summary>
    /// Stays null when the attribute is absent; the parser treats any non-null value, whatever its
    /// text, as evicted.
    /// </summary>
    [XmlAttribute(AttributeName = "evicted")]
    public string? Evicted { get; set; }

    [XmlAttribute(AttributeName = "conf")]
    public string? Configuration { get; set; }

    [XmlAttribute(AttributeName = "position")]
    public string? Position { get; set; }

    [XmlElement(ElementName = "license")]
    public LicenseIvyReport[]? Licenses { get; set; }

    [XmlElement(ElementName = "caller")]
    public CallerIvyReport[]? Callers { get; set; }
}

public sealed class LicenseIvyReport
{
    [XmlAttribute(AttributeName = "name")]
    public string? Name { get; set; }

    [XmlAttribute(AttributeName = "url")]
    public string? Url { get; set; }
}

public sealed class CallerIvyReport
{
    [XmlAttribute(AttributeName = "organisation")]
    public string? Organisation { get; set; }

    [XmlAttribute(AttributeName = "name")]
    public string? Name { get; set; }

    [XmlAttribute(AttributeName = "conf")]
    public string? Configuration { get; set; }

    /// <summary>
    /// Together with organisation and name, callerrev forms the parent's key in the parser.
    /// </summary>
    [XmlAttribute(AttributeName = "callerrev")]
    public string? CallerRevision { get; set; }
}
