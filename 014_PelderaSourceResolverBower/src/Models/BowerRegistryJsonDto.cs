/*
 * Maps a .bowerrc JSON file through Newtonsoft.Json. Hyphenated keys are bound explicitly, and the
 * other keys match by property name. The extensions look for ${...} placeholders in the proxy,
 * path, resolver and certificate settings and in the nested Scripts and Storage values, and either
 * report them or remove them. Registry and the list properties are never examined.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace Peldera.SourceResolver.Bower.Models;

[SuppressMessage("Usage", "CA2227:Collection properties should be read only", Justification = "Generated DTO from file")]
public sealed class BowerRegistryJsonDto
{
    public string? Registry { get; set; }
    public string? Proxy { get; set; }

    [JsonProperty(PropertyName = "https-proxy")]
    public string? HttpsProxy { get; set; }

    public List<string>? Resolvers { get; set; }
    public string? Cwd { get; set; }
    public string? Directory { get; set; }

    [JsonProperty(PropertyName = "shorthand-resolver")]
    public string? ShorthandResolver { get; set; }

    public string? Ca { get; set; }
    /// <summary>
    /// Color, Timeout, Interactive and StrictSsl are non-nullable, so a missing key reads as false
    /// or 0.
    /// </summary>
    public bool Color { get; set; }
    public int Timeout { get; set; }

    [JsonProperty(PropertyName = "strict-ssl")]
    public bool StrictSsl { get; set; }

    public Storage? Storage { get; set; }
    public bool Interactive { get; set; }
    public List<string>? ShallowCloneHosts { get; set; }
    public Scripts? Scripts { get; set; }
    public List<string>? IgnoredDependencies { get; set; }
}

[SuppressMessage("ReSharper", "InconsistentNaming")]
public sealed class Storage
{
    public string? Packages { get; set; }
    public string? Registry { get; set; }
    public string? Links { get; set; }
}

[SuppressMessage("ReSharper", "InconsistentNaming")]
public sealed class Scripts
{
    public string? Preinstall { get; set; }
    public string? Postinstall { get; set; }
    public string? Preuninstall { get; set; }
}


public static class BowerRegistryJsonDtoExtensions
{
    /* 
       Mach patterns:  
       ${ENV}
       ${ENV-USERNAME}
       ${null-SOmeOtherVariable}
      */
    private const string MachPattern = @"\$\{.*\}*";

    /// <summary>
    /// Returns true at the first setting that contains a placeholder; null settings are tested as
    /// empty strings and never match.
    /// </summary>
    public static bool HasUserDefineEnvVariables(this BowerRegistryJsonDto registry)
    {
        var regex = new Regex(MachPattern);
        if (regex.IsMatch(registry.Ca ?? string.Empty))
        {
            return true;
        }

        if (regex.IsMatch(registry.Cwd ?? string.Empty))
        {
            return true;
        }

        if (regex.IsMatch(registry.Directory ?? string.Empty))
        {
            return true;
        }

        if (regex.IsMatch(registry.Proxy ?? string.Empty))
        {
            return true;
        }

        if (regex.IsMatch(registry.ShorthandResolver ?? string.Empty))
        {
            return true;
        }

        if (regex.IsMatch(registry.HttpsProxy ?? string.Empty))
        {
            return true;
        }

        if (regex.IsMatch(registry.Scripts?.Postinstall ?? string.Empty))
        {
            return true;
        }

        if (regex.IsMatch(registry.Scripts?.Preinstall ?? string.Empty))
        {
            return true;
        }

        if (regex.IsMatch(registry.Scripts?.Preuninstall ?? string.Empty))
        {
            return true;
        }

        if (regex.IsMatch(registry.Storage?.Links ?? string.Empty))
        {
            return true;
        }

        if (regex.IsMatch(registry.Storage?.Packages ?? string.Empty))
        {
            return true;
        }

        return regex.IsMatch(registry.Storage?.Registry ?? string.Empty);
    }

    public static void RemoveAllEnvVariables(this BowerRegistryJsonDto registry)
    {
        var regex = new Regex(MachPattern);

        registry.Ca = regex.IsMatch(registry.Ca ?? string.Empty) ? null : registry.Ca;
        registry.Cwd = regex.IsMatch(registry.Cwd ?? string.Empty) ? null : registry.Cwd;
        registry.Directory = regex.IsMatch(registry.Directory ?? string.Empty) ? null : registry.Directory;
        registry.Proxy =
            regex.IsMatch(registry.Proxy ?? string.Empty) ? null : registry.Proxy;
        registry.ShorthandResolver = regex.IsMatch(registry.ShorthandResolver ?? string.Empty)
            ? null
            : registry.ShorthandResolver;
        registry.HttpsProxy =
            regex.IsMatch(registry.HttpsProxy ?? string.Empty) ? null : registry.HttpsProxy;

        if (registry.Scripts is not null)
        {
            registry.Scripts.Postinstall =
                regex.IsMatch(registry.Scripts?.Postinstall ?? string.Empty)
                    ? null
                    : registry.Scripts.Postinstall;
            registry.Scripts.Preinstall =
                regex.IsMatch(registry.Scripts?.Preinstall ?? string.Empty) ? null : registry.Scripts.Preinstall;
            registry.Scripts.Preuninstall = regex.IsMatch(registry.Scripts?.Preuninstall ?? string.Empty)
                ? null
                : registry.Scripts.Preuninstall;
            // An emptied Scripts section is removed entirely. Values that were already empty
            // strings count as empty here too.
            if (string.IsNullOrEmpty(registry.Scripts.Postinstall) &&
                string.IsNullOrEmpty(registry.Scripts.Preinstall) &&
                string.IsNullOrEmpty(registry.Scripts.Preuninstall))
            {
                registry.Scripts = null;
            }
        }

        if (registry.Storage is not null)
        {
            registry.Storage.Links = regex.IsMatch(registry.Storage?.Links ?? string.Empty)
                ? null
                : registry.Storage.Links;
            registry.Storage.Packages = regex.IsMatch(registry.Storage?.Packages ?? string.Empty)
                ? null
                : registry.Storage.Packages;
            registry.Storage.Registry = regex.IsMatch(registry.Storage?.Registry ?? string.Empty)
                ? null
                : registry.Storage.Registry;
            // Storage is dropped by the same rule once Links, Packages and Registry are all null
            // or empty.
            if (string.IsNullOrEmpty(registry.Storage.Links) &&
                string.IsNullOrEmpty(registry.Storage.Packages) &&
                string.IsNullOrEmpty(registry.Storage.Registry))
            {
                registry.Storage = null;
            }
        }
    }
}
