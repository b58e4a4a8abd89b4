/*
 * Maps the infrastructure's DependencyType values onto ResolvingModuleType through one switch
 * expression. It is written as an extension method, so a caller can write
 * value.DependencyTypeToResolvingModuleType().
 */
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.PackageManagersDomain
{
    /// <summary>
    /// The mapping is not one-to-one: NPM and LERNA both yield Npm, and PYTHON yields Pip, so a
    /// ResolvingModuleType cannot be turned back into the DependencyType it came from. Any
    /// DependencyType not named in an arm falls through the discard arm to Unknown rather than
    /// throwing, so callers must be ready to handle Unknown.
    /// </summary>
    public static class ResolvingModuleTypeConverter
    {
        /// <summary>
        /// Converts a <see cref="DependencyType"/> to <see cref="ResolvingModuleType"/>
        /// </summary>
        /// <param name="value"><see cref="DependencyType"/> to be converted</param>
        /// <returns>The converted <see cref="ResolvingModuleType"/>, or <see cref="ResolvingModuleType.Unknown"/> if not found</returns>
        public static ResolvingModuleType DependencyTypeToResolvingModuleType(this DependencyType value) =>
            value switch
            {
                DependencyType.BOWER => ResolvingModuleType.Bower,
                DependencyType.MAVEN => ResolvingModuleType.Maven,
                DependencyType.NPM => ResolvingModuleType.Npm,
                DependencyType.NUGET => ResolvingModuleType.Nuget,
                DependencyType.PYTHON => ResolvingModuleType.Pip,
                DependencyType.GRADLE => ResolvingModuleType.Gradle,
                DependencyType.YARN => ResolvingModuleType.Yarn,
                DependencyType.COMPOSER => ResolvingModuleType.Composer,
                DependencyType.SBT => ResolvingModuleType.Sbt,
                DependencyType.DOCKER => ResolvingModuleType.Docker,
                DependencyType.LERNA => ResolvingModuleType.Npm,
                DependencyType.IVY => ResolvingModuleType.Ivy,
                DependencyType.COCOAPODS => ResolvingModuleType.CocoaPods,
                DependencyType.CARTHAGE => ResolvingModuleType.Carthage,
                DependencyType.SWIFTPM => ResolvingModuleType.SwiftPm,
                DependencyType.GOMODULES => ResolvingModuleType.GoModules,
                DependencyType.RUBYGEMS => ResolvingModuleType.RubyGems,
                DependencyType.POETRY => ResolvingModuleType.Poetry,
                DependencyType.UNITY => ResolvingModuleType.Unity,
                DependencyType.CPAN => ResolvingModuleType.Cpan,
                _ => ResolvingModuleType.Unknown
            };
    }
}
