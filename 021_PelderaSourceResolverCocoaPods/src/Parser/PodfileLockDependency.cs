/*
 * Intermediate pod record filled by the parser, with duplicate child names collapsed by the set.
 * The parameterless form leaves Name null, meaning no pod is pending yet.
 */
using System.Collections.Generic;

namespace Peldera.SourceResolver.CocoaPods.Parser;

internal sealed class PodfileLockDependency
{
    public readonly string Name;
    public readonly string Version;
    public readonly bool IsDirect;
    public readonly ICollection<string> Children = new HashSet<string>();

    public PodfileLockDependency()
    {
    }

    public PodfileLockDependency(string name, string version, bool isDirect)
    {
        Name = name;
        Version = version;
        IsDirect = isDirect;
    }
}
