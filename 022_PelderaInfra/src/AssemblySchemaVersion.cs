/*
 * Declares an assembly-level attribute, repeatable on one assembly, that pairs a schema name with
 * an integer version.
 */
using System.Reflection;

namespace Peldera.Infra;

[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
public sealed class AssemblySchemaVersion : Attribute
{
    public AssemblySchemaVersion(string schemaName, int version)
    {
        SchemaName = schemaName;
        Version = version;
    }

    public string SchemaName { get; }

    public int Version { get; }
}
