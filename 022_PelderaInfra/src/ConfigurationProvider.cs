/*
 * Builds a Config.Net proxy for a settings interface from one or more stores, applying type
 * parsers added by subclasses, then walks the interface to reject required values left at their
 * defaults. A property is required unless a ConfigurationOptionsAttribute sets AllowDefault true.
 * The walk recurses into interface-typed properties with a growing dotted key prefix and into
 * inherited interfaces, and every failure throws instead of returning a partial result.
 */
using System.Reflection;
using Config.Net;
using Config.Net.Json.Stores;
using MoreLinq.Extensions;

namespace Peldera.Infra;

public class ConfigurationProvider
{
    /// <summary>
    /// Parsers are applied when each proxy is built, so one must be added before a Load call to
    /// affect it.
    /// </summary>
    private readonly List<ITypeParser> _typeParsers;
    private const string ConfigurationFolderName = "Configuration";

    public ConfigurationProvider() => _typeParsers = new List<ITypeParser>();

    [Obsolete("We don't use file configuration anymore, only use environment variable")]
    public TConfig LoadFromFileAndEnvironmentVariables<TConfig>() where TConfig : class
    {
        // The file name is the type name minus one leading 'I' plus .json, under Configuration;
        // IDbConfig maps to Configuration/DbConfig.json.
        var filePath = Path.Join(ConfigurationFolderName, GetInterfaceMatchingConfigFileName(typeof(TConfig).Name));
        // Checking first makes the error show the fully resolved path and the naming rule.
        EnsureConfigurationFileExists(filePath);

        return
            LoadFromConfigStores<TConfig>(new IConfigStore[]
            {
                new JsonFileConfigStore(filePath, throwOnFileNotFound: true),
                new EnvironmentVariablesConfigStore()
            });
    }

    public TConfig LoadFromEnvironmentVariables<TConfig>() where TConfig : class =>
        LoadFromConfigStores<TConfig>(new IConfigStore[] { new EnvironmentVariablesConfigStore() });

    private TConfig LoadFromConfigStores<TConfig>(IReadOnlyCollection<IConfigStore> configStores) where TConfig : class
    {
        var configurationBuilder = new ConfigurationBuilder<TConfig>();
        foreach (var configStore in configStores)
        {
            configurationBuilder.UseConfigStore(configStore);
        }

        foreach (var typeParser in _typeParsers)
        {
            configurationBuilder.UseTypeParser(typeParser);
        }

        var configInstance = configurationBuilder.Build();
        // Validation reads the same stores that fed the builder, so key presence checks agree with
        // the values the proxy sees.
        EnforceRequiredProperties(configInstance, typeof(TConfig), configStores);

        return configInstance;
    }

    /// <summary>
    /// Protected, so only a subclass can register parsers for custom property types.
    /// </summary>
    protected void AddTypeParser(ITypeParser typeParser) => _typeParsers.Add(typeParser);

    private static string GetInterfaceMatchingConfigFileName(string interfaceName) =>
        interfaceName.TrimFirstChar('I') + ".json";

    private static void EnsureConfigurationFileExists(string path)
    {
        if (!File.Exists(path))
        {
            throw new FileLoadException($"Can't locate config file at {Path.GetFullPath(path)}\n" +
                                        "Config file should match interface name, without the 'I' and with a .json extension");
        }
    }

    /// <summary>
    /// A key counts as provided when any store returns non-null for it, so an empty value still
    /// counts.
    /// </summary>
    private static bool IsKeyProvided(string fullKeyName, IReadOnlyCollection<IConfigStore> configStores) =>
        configStores.Any(configStore => configStore.Read(fullKeyName) != null);

    private static void EnforceRequiredProperties(object configInstance, Type declaredType,
        IReadOnlyCollection<IConfigStore> configStores, string parentKeyName = null)
    {
        // The lookup holds required properties under false and optional ones under true;
        // GetProperties on an interface omits members of interfaces it inherits, which the final
        // loop covers.
        var properties = declaredType.GetProperties().ToLookup(CanPropertyBeDefault);

        // Ensure all properties marked with AllowDefault == false are defined
        properties[false].ForEach(property => EnsureNotDefault(configInstance, property, declaredType, parentKeyName));

        // Required interface properties can be recursed into without a null check because
        // EnsureNotDefault has already thrown for a null one.
        var subInterfaces =
            properties[true].Where(a => IsKeyProvided(parentKeyName.JoinIgnoreNull(a.Name, '.'), configStores))
                . // Filter out AllowDefault==true sub interfaces which were not provided in configurationSource
                Concat(properties[false]).Where(a => a.PropertyType.IsInterface);

        foreach (var property in subInterfaces)
        {
            // The prefix gains one segment per level: null with Db gives Db, and at the next level
            // Db with Host gives Db.Host, which the environment store also tries as DB_HOST.
            EnforceRequiredProperties(property.GetValue(configInstance), property.PropertyType, configStores,
                parentKeyName.JoinIgnoreNull(property.Name, '.'));
        }

        // Recursively check that all sub types of the configuration interface also apply to this rule. Intentionally we do not check it for default values since sub interfaces can't have default values
        foreach (var inheritedInterface in declaredType.GetInterfaces())
        {
            // The same proxy and prefix are passed on, because inherited members are read from the
            // same object, only through a different declaring interface.
            EnforceRequiredProperties(configInstance, inheritedInterface, configStores, parentKeyName);
        }
    }

    private static void EnsureNotDefault(object configInstance, PropertyInfo property, Type declaredType,
        string parentKeyName)
    {
        var propertyValue = property.GetValue(configInstance);
        // Enum properties are skipped as well, so an enum whose value is zero is never rejected
        // either.
        if (property.PropertyType == typeof(bool) || (property.PropertyType.IsEnum))
        {
            // Exception case, default will be false, need to wait for library fix (?)
            return;
        }

        bool isDefault;
        if (property.PropertyType.IsValueType)
        {
            // The boxed value is compared with a fresh default, so 0 for an int or TimeSpan.Zero
            // counts as missing even when set on purpose.
            isDefault = propertyValue == null || propertyValue.Equals(Activator.CreateInstance(property.PropertyType));
        }
        else if (property.PropertyType == typeof(string))
        {
            // A string fails when it is null, empty or whitespace only.
            isDefault = ((string) propertyValue).IsNullOrWhitespace();
        }
        else
        {
            // Any other reference type, sub-interfaces included, fails only when null.
            isDefault = propertyValue == null;
        }

        if (isDefault)
        {
            var fullKeyName = parentKeyName.JoinIgnoreNull(property.Name, '.');
            throw new Exception($"Error - illegal default value in configuration.  [{nameof(declaredType)}={declaredType}, " +
                                $"Config key name: {nameof(fullKeyName)}={fullKeyName}, {nameof(propertyValue)}={propertyValue}]");
        }
    }

    /// <summary>
    /// Returns false, meaning required, when no ConfigurationOptionsAttribute is present;
    /// WorkerConfigurationOptionAttribute counts because it derives from it.
    /// </summary>
    private static bool CanPropertyBeDefault(PropertyInfo property)
    {
        var allowDefaults = property.GetCustomAttributes()
            .Where(a => (a is ConfigurationOptionsAttribute))
            . // Only provided if ConfigurationOptionsAttribute
            Cast<ConfigurationOptionsAttribute>().Select(a => a.AllowDefault).ToList();
        if (allowDefaults.None())
        {
            return false;
        }

        var canBeDefault = allowDefaults.First();
        // When several such attributes sit on one property, all must agree on AllowDefault; a
        // disagreement throws instead of one being picked.
        if (allowDefaults.Any(requiredFlag => requiredFlag != canBeDefault))
        {
            throw new Exception($"Error in {nameof(ConfigurationProvider)}: Multiple conflicting required flags defined for property. [{nameof(property.Name)}={property.Name}]");
        }

        return canBeDefault;
    }
}
