using System.Diagnostics.CodeAnalysis;

namespace Peldera.SourceResolver.Npm;

/// <summary>汇编锚点</summary>
[SuppressMessage("Major Code Smell", "S3903:Types should be defined in named namespaces", Justification = "用于类型查找")]
[SuppressMessage("Minor Code Smell", "S2094:Classes should not be empty", Justification = "用于类型查找")]
[SuppressMessage("Minor Code Smell", "S2094:Classes should not be empty", Justification = "用于类型查找")]
internal sealed class AssemblyAnchor;
