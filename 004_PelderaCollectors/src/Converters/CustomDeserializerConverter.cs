/*
 * Base class for Newtonsoft.Json converters that only read: CanWrite is false and WriteJson throws
 * NotSupportedException, while CanConvert accepts every type.
 */
using System;
using Peldera.Logging.Abstractions.Interfaces;
using Newtonsoft.Json;

namespace Peldera.Collectors.Converters
{
    public abstract class CustomDeserializerConverter : JsonConverter
    {
        /// <summary>
        /// Static, so every derived converter shares one logger, which stays null until some code
        /// assigns it.
        /// </summary>
        protected static IExtendedLogger Logger { get; set; }

        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return true;
        }

        public override void WriteJson(
            JsonWriter writer,
            object value,
            JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
