/*
 * XmlSerializer models for Maven settings profiles: a profile's id, activation, repositories,
 * properties and plugin repositories, plus wrappers for the profile and active-profile lists.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Peldera.SourceResolver.Maven.Models;

public sealed class Profile
{
    [XmlElement("id")]
    public string Id { get; set; }

    [XmlElement("activation")]
    public Activation Activation { get; set; }

    [XmlElement("repositories")]
    public Repositories Repositories { get; set; }

    [XmlElement("properties")]
    public Properties Properties { get; set; }

    [XmlElement("pluginRepositories")]
    public PluginRepositories PluginRepositories { get; set; }
}

public sealed class Property
{
    [XmlElement("name")]
    public string Name { get; set; }

    [XmlElement("value")]
    public string Value { get; set; }
}

public sealed class Properties
{
    /// <summary>
    /// Only the tomcatPath property element is mapped, and XmlSerializer skips other child
    /// elements.
    /// </summary>
    [XmlElement("tomcatPath")]
    public string TomcatPath { get; set; }
}


public sealed class Snapshots
{
    /// <summary>
    /// Kept as text, so the value is not parsed as a boolean.
    /// </summary>
    [XmlElement("enabled")]
    public string Enabled { get; set; }
}

public sealed class PluginRepository
{
    [XmlElement("id")]
    public string Id { get; set; }

    [XmlElement("url")]
    public string Url { get; set; }

    [XmlElement("snapshots")]
    public Snapshots Snapshots { get; set; }
}

public sealed class PluginRepositories
{
    /// <summary>
    /// XmlElement on a list maps each repeated pluginRepository child directly, with no extra
    /// wrapper element.
    /// </summary>
    [XmlElement("pluginRepository")]
    public List<PluginRepository> PluginRepository { get; set; }
}

public sealed class Profiles
{
    [XmlElement("profile")]
    public List<Profile> Profile { get; set; }
}

public sealed class ActiveProfiles
{
    [XmlElement("activeProfile")]
    public List<string> ActiveProfile { get; set; }
}
