using System.Diagnostics.CodeAnalysis;

namespace Peldera.SourceResolver.Npm;

/// <summary>
/// Empty marker type whose only use is to locate this assembly for registration scans.
/// </summary>
[SuppressMessage("Major Code Smell", "S3903:Types should be defined in named namespaces", Justification = "Used only to locate this assembly by type")]
[SuppressMessage("Minor Code Smell", "S2094:Classes should not be empty", Justification = "Used only to locate this assembly by type")]
internal sealed class AssemblyAnchor;
