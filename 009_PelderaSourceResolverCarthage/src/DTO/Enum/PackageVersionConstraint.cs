namespace Peldera.SourceResolver.Carthage.DTO.Enum
{
    /// <summary>
    /// Version constraint type for a given package specified in a Carthage manifest.
    /// Allowed prefixes for each kind of filter is described [here](https://github.com/Carthage/Carthage/blob/master/Documentation/Artifacts.md#version-constraints).
    /// </summary>
    public enum PackageVersionConstraint
    {
        /// <summary>
        /// The declaration order decides how constraints of different kinds are ordered: Any first,
        /// GitReference last.
        /// </summary>
        Any,
        CompatibleWith,
        AtLeast,
        Exactly,
        GitReference
    }
}
