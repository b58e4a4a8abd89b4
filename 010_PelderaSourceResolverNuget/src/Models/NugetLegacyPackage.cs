/*
 * Maps one package entry of a legacy packages XML list to and from attributes through
 * IXmlSerializable. Reading takes id, version, targetFramework and developmentDependency, each
 * tried in a few fixed casings. Writing emits name, version, targetFramework and isDevelopment.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Peldera.SourceResolver.Nuget.Models;

public class NugetLegacyPackage : IXmlSerializable
{
    public string Name { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    public string? TargetFramework { get; set; }
    public bool IsDevelopment { get; set; }

    public XmlSchema? GetSchema() => null;

    public void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString("name", Name);
        writer.WriteAttributeString("version", Version);
        writer.WriteAttributeString("targetFramework", TargetFramework);
        writer.WriteAttributeString("isDevelopment", IsDevelopment.ToString());
    }

    public void ReadXml(XmlReader reader)
    {
        reader.MoveToContent();
        // Only these three spellings are tried, so "Id" matches but "iD" does not.
        Name = reader.GetAttribute("id") ?? reader.GetAttribute("Id") ?? reader.GetAttribute("ID");
        Version = reader.GetAttribute("version") ?? reader.GetAttribute("Version") ?? reader.GetAttribute("VERSION");
        TargetFramework = reader.GetAttribute("targetFramework") ?? reader.GetAttribute("TargetFramework") ??
                          reader.GetAttribute("targetframework") ?? reader.GetAttribute("TARGETFRAMEWORK");
        var isDev = reader.GetAttribute("developmentDependency") ?? reader.GetAttribute("DevelopmentDependency") ??
                    reader.GetAttribute("developmentdependency") ?? reader.GetAttribute("DEVELOPMENTDEPENDENCY");
        if (isDev != null)
        {
            // bool.Parse accepts "true" or "false" in any letter case and throws FormatException
            // on any other text; when the attribute is absent the flag keeps its current value.
            IsDevelopment = bool.Parse(isDev);
        }

        // The flag must be read before ReadStartElement moves the reader. A self-closing <package
        // ... /> has no end tag, so calling ReadEndElement for it would fail or consume the
        // parent's end tag.
        var isEmptyElement = reader.IsEmptyElement;
        reader.ReadStartElement();
        if (!isEmptyElement)
        {
            reader.ReadEndElement();
        }
    }
}
