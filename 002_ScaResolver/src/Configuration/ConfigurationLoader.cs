/*
 * Reads a YAML configuration file into ScaResolverConfiguration and fills unset properties from
 * DefaultValue attributes on the configuration interfaces. LoadConfiguration records whether the
 * extension was supported and whether the file had content. It also remembers which top-level keys
 * the file named. SetPropertiesDefaultValues uses those keys so values the file sets explicitly to
 * a type default are kept. The loader holds state, so its flags and key list describe the last
 * load.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using YamlDotNet.Core;

namespace ScaResolver.Configuration;

public class ConfigurationLoader : IConfigurationLoader
{
    public bool IsConfigurationValid { get; private set; }
    public bool IsConfigurationSupported { get; private set; }

    /// <summary>The property names the last YAML file read gives a value to.</summary>
    private ICollection<string> _namesInFile = new List<string>();
    
    private enum ConfigurationFileType
    {
        None,
        Unknown,
        Ini,
        Yaml
    }

    /// <summary>
    /// Only .yaml and .yml files are read; an empty path, .ini or any other extension sets
    /// IsConfigurationSupported to false and returns an empty configuration rather than null.
    /// </summary>
    public IScaResolverConfiguration LoadConfiguration(string configFilePath)
    {
        ConfigurationFileType configType = GetConfigurationFileType(configFilePath);
        switch (configType)
        {
            case ConfigurationFileType.Yaml:
                IsConfigurationSupported = true;
                return LoadYamlConfiguration(configFilePath);
            default:
                IsConfigurationSupported = false;
                return new ScaResolverConfiguration();
        }
    }

    private static ConfigurationFileType GetConfigurationFileType(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return ConfigurationFileType.None;
        }

        // Lower-casing makes the match ignore case, so "settings.YML" is treated as YAML.
        var extension = Path.GetExtension(path).ToLowerInvariant();
        switch (extension.TrimStart('.'))
        {
            case "ini":
                return ConfigurationFileType.Ini;
            case "yaml":
            case "yml":
                return ConfigurationFileType.Yaml;
            default:
                return ConfigurationFileType.Unknown;
        }
    }

    private IScaResolverConfiguration? LoadYamlConfiguration(string yamlFilePath)
    {
        // A line counts as content unless it is blank, a comment starting with '#', or one of the
        // "---" and "..." document markers; lines are trimmed of spaces and carriage returns
        // before this check.
        static bool ValidLine(string line)
        {
            return !line.StartsWith('#') && 
                   !string.IsNullOrWhiteSpace(line) &&
                   !"...".Equals(line) && 
                   !"---".Equals(line);
        }

        var yamlDeserializer = new YamlDotNet.Serialization.Deserializer();
        string? yaml = null;
        try
        {
            using var yamlFileReader = File.OpenText(yamlFilePath);
            yaml = yamlFileReader.ReadToEnd();
            var lines = yaml.Split("\n").Select(s => s.Trim('\r', ' '));
            // A file holding only comments, blanks and markers is reported invalid and yields an
            // empty configuration without being deserialized.
            if (!lines.Any(ValidLine))
            {
                IsConfigurationValid = false;
                return new ScaResolverConfiguration();
            }
            var configurationFile = yamlDeserializer.Deserialize<ScaResolverConfiguration>(yaml);
            if (configurationFile == null)
            {
                IsConfigurationValid = false;
                return new ScaResolverConfiguration();
            }

            IsConfigurationValid = true;
            // The text is parsed a second time into a dictionary only to capture its top-level key
            // names for SetPropertiesDefaultValues.
            _namesInFile = yamlDeserializer.Deserialize<Dictionary<string, object>>(yaml).Keys;
            return configurationFile;
        }
        catch (global::YamlDotNet.Core.YamlException ex)
        {
            // Quotes the failing span, e.g. indices 10 to 14 of a 50-character file give
            // yaml[10..14], or an empty string when the span ends past the text, then rethrows
            // with line and column and the original as inner exception.
            var contextValue = yaml?.Length >= ex.End.Index ? yaml[ex.Start.Index..ex.End.Index] : "";
            throw new global::YamlDotNet.Core.YamlException($"Failed parsing '{contextValue}'" +
                $"@{ex.Start.Line}:{ex.Start.Column}", ex);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Applies DefaultValue attributes from the configuration interface and its base interfaces,
    /// but only to properties still null or at their type default that the file read does not
    /// name, so values set by the file (Low, Verbose, false, 0 included) are kept.
    /// </summary>
    public void SetPropertiesDefaultValues(IScaResolverConfiguration scaResolverConfiguration)
    {
        var interfaceType = typeof(IScaResolverConfiguration);
        var properties = interfaceType.GetProperties().ToList();
        // GetInterfaces returns every interface the configuration interface inherits, so defaults
        // declared on base interfaces are applied too.
        foreach (var type in interfaceType.GetInterfaces())
        {
            properties.AddRange(type.GetProperties());
        }
        foreach (var prop in properties)
        {
            var defaultValueAttribute = prop.GetCustomAttribute<DefaultValueAttribute>();
            if (defaultValueAttribute == null) continue;

            // The property is looked up by name on the runtime type; one the concrete class lacks
            // is skipped.
            var property = scaResolverConfiguration.GetType().GetProperty(prop.Name);
            if (property == null) continue;

            var value = property.GetValue(scaResolverConfiguration);
            var defaultValue = GetDefaultValue(property.PropertyType);
            // Null, or a value type at its default (e.g. 0 or false) that the file does not name,
            // is unset.
            if (value != null && (!value.Equals(defaultValue) || _namesInFile.Contains(prop.Name)))
            {
                continue;
            }

            // The attribute value is assigned as it is, so its type must fit the property or
            // SetValue throws.
            property.SetValue(scaResolverConfiguration, defaultValueAttribute.Value);
        }
    }

    private static object? GetDefaultValue(Type type)
    {
        // Value types get their zero value, e.g. 0 for int and false for bool; reference types
        // compare against null.
        return type.IsValueType ? Activator.CreateInstance(type) : null;
    }
}
