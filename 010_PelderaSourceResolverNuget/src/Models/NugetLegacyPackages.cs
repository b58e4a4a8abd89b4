/*
 * Root for XmlSerializer: each <package> child under <packages> becomes one list item.
 */
using System.Xml.Serialization;

namespace Peldera.SourceResolver.Nuget.Models;

[XmlRoot("packages")]
public sealed class NugetLegacyPackages
{
    [XmlElement("package")]
    public List<NugetLegacyPackage>? Packages { get; set; }
}
