/*
 * Stands in for the Config.Net package (not served here): the store and parser contracts and the
 * option attribute, with only the members Peldera.Infra uses.
 */
namespace Config.Net
{
    public interface IConfigStore : IDisposable
    {
        bool CanRead { get; }
        bool CanWrite { get; }
        string Name { get; }
        string Read(string key);
        void Write(string key, string value);
    }

    public interface ITypeParser
    {
        IEnumerable<Type> SupportedTypes { get; }
        bool TryParse(string value, Type t, out object result);
        string ToRawString(object value);
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class OptionAttribute : Attribute
    {
        /// <summary>Alternative key name used instead of the property name.</summary>
        public string Alias { get; set; }

        /// <summary>Value used when no store has the key; a string is converted like a stored value.</summary>
        public object DefaultValue { get; set; }
    }
}
