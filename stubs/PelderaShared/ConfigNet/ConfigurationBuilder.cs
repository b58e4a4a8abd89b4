/*
 * Stands in for the Config.Net package (not served here): builds a read-only proxy of a settings
 * interface whose properties are read from the stores in the order they were added. Nested
 * interface properties read under a dotted key prefix ("Parent.Child"); a key no store has falls
 * back to OptionAttribute.DefaultValue, else default(T).
 */
using System.Globalization;
using System.Reflection;
using Config.Net.Core;

namespace Config.Net
{
    public class ConfigurationBuilder<T> where T : class
    {
        private readonly List<IConfigStore> _stores = new();
        private readonly List<ITypeParser> _parsers = new();

        public ConfigurationBuilder<T> UseConfigStore(IConfigStore store)
        {
            _stores.Add(store);
            return this;
        }

        public ConfigurationBuilder<T> UseTypeParser(ITypeParser parser)
        {
            _parsers.Add(parser);
            return this;
        }

        public T Build() => (T) ConfigProxy.Create(typeof(T), null, _stores, _parsers);
    }

    public class ConfigProxy : DispatchProxy
    {
        private IReadOnlyList<IConfigStore> _stores;
        private IReadOnlyList<ITypeParser> _parsers;
        private string _prefix;
        private Dictionary<string, PropertyInfo> _getters;
        private readonly Dictionary<string, object> _nested = new();

        internal static object Create(Type interfaceType, string prefix, IReadOnlyList<IConfigStore> stores,
            IReadOnlyList<ITypeParser> parsers)
        {
            var proxy = (ConfigProxy) Create(interfaceType, typeof(ConfigProxy));
            proxy._stores = stores;
            proxy._parsers = parsers;
            proxy._prefix = prefix;
            proxy._getters = new[] { interfaceType }.Concat(interfaceType.GetInterfaces())
                .SelectMany(type => type.GetProperties())
                .Where(property => property.GetMethod != null)
                .GroupBy(property => property.GetMethod.Name)
                .ToDictionary(group => group.Key, group => group.First());
            return proxy;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            // Only property getters are answered here: setting a property, or calling any other
            // member of the interface, throws NotSupportedException, whereas Config.Net also
            // supports writable properties and stores their values in a store that can write.
            if (targetMethod == null || !_getters.TryGetValue(targetMethod.Name, out var property))
            {
                throw new NotSupportedException($"Only property getters are supported by the configuration proxy ({targetMethod?.Name})");
            }

            var option = property.GetCustomAttributes<OptionAttribute>(true).FirstOrDefault();
            var name = string.IsNullOrEmpty(option?.Alias) ? property.Name : option.Alias;
            var key = _prefix == null ? name : $"{_prefix}.{name}";
            var type = property.PropertyType;

            if (type.IsInterface && !IsCollectionType(type))
            {
                lock (_nested)
                {
                    if (!_nested.TryGetValue(key, out var nested))
                    {
                        nested = Create(type, key, _stores, _parsers);
                        _nested[key] = nested;
                    }

                    return nested;
                }
            }

            var raw = _stores.Where(store => store.CanRead).Select(store => store.Read(key))
                .FirstOrDefault(value => value != null);
            if (raw != null && TryConvert(raw, type, out var result))
            {
                return result;
            }

            if (option?.DefaultValue != null)
            {
                if (type.IsInstanceOfType(option.DefaultValue))
                {
                    return option.DefaultValue;
                }

                if (TryConvert(Convert.ToString(option.DefaultValue, CultureInfo.InvariantCulture), type, out var converted))
                {
                    return converted;
                }
            }

            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        private static bool IsCollectionType(Type type) =>
            type.IsGenericType && typeof(System.Collections.IEnumerable).IsAssignableFrom(type);

        private bool TryConvert(string raw, Type type, out object result)
        {
            var parser = _parsers.FirstOrDefault(p => p.SupportedTypes?.Contains(type) == true);
            if (parser != null)
            {
                return parser.TryParse(raw, type, out result);
            }

            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            try
            {
                if (underlying == typeof(string))
                {
                    result = raw;
                }
                else if (underlying == typeof(string[]))
                {
                    result = FlatArrays.ParseList(raw);
                }
                else if (underlying.IsEnum)
                {
                    result = Enum.Parse(underlying, raw, ignoreCase: true);
                }
                else if (underlying == typeof(TimeSpan))
                {
                    result = TimeSpan.Parse(raw, CultureInfo.InvariantCulture);
                }
                else if (underlying == typeof(Uri))
                {
                    result = new Uri(raw, UriKind.RelativeOrAbsolute);
                }
                else if (underlying == typeof(bool))
                {
                    result = raw.Trim() switch
                    {
                        "1" or "yes" or "Yes" or "YES" => true,
                        "0" or "no" or "No" or "NO" => false,
                        var text => bool.Parse(text)
                    };
                }
                else
                {
                    result = Convert.ChangeType(raw, underlying, CultureInfo.InvariantCulture);
                }

                return true;
            }
            catch (Exception exception) when (exception is FormatException or InvalidCastException or OverflowException or ArgumentException)
            {
                result = null;
                return false;
            }
        }
    }
}
