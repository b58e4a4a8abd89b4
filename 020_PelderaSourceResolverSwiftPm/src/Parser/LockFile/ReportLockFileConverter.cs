/*
 * Newtonsoft converter that reads a lock-file JSON object and returns the V1 or V2 model according
 * to its version field; writing is not supported.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Peldera.SourceResolver.SwiftPm.Parser.LockFile;

public sealed class ReportLockFileConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(ReportLockFile);
    }

    /// <summary>
    /// Formats 2 and 3 keep pins at the top level. Any other or missing version is read as format 1, with
    /// pins under "object".
    /// </summary>
    public override object ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        var obj = JObject.Load(reader);
        // The version key is matched case-insensitively; when it is absent the value is null, so
        // the file falls to the format 1 branch.
        var version = obj.GetValue(nameof(ReportLockFile.Version), StringComparison.OrdinalIgnoreCase)?.ToObject<int>();

        if (version == 2 || version == 3)
        {
            // A missing pins array yields null here, which the constructor turns into an empty
            // list.
            return new ReportLockFileV2(obj
                .GetValue(nameof(ReportLockFileV2.Pins), StringComparison.OrdinalIgnoreCase)?
                .ToObject<IEnumerable<ReportLockFilePinV2>>());
        }

        return new ReportLockFileV1(obj
            .GetValue("object", StringComparison.OrdinalIgnoreCase)?
            .ToObject<JObject>()?
            .GetValue(nameof(ReportLockFileV1.Pins), StringComparison.OrdinalIgnoreCase)?
            .ToObject<IEnumerable<ReportLockFilePinV1>>());
    }

    /// <summary>
    /// False, so Newtonsoft never routes serialization through WriteJson.
    /// </summary>
    public override bool CanWrite { get; } = false;

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        throw new NotSupportedException();
    }
}
