/*
 * Declares an empty sealed internal class with no members or behavior.
 */
namespace Peldera.SourceResolver.Nuget;

sealed internal class AssemblyAnchor
{
}
