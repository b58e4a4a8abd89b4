using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.PackageManagersDomain
{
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
                DependencyType.Bower => ResolvingModuleType.Bower,
                DependencyType.Maven => ResolvingModuleType.Maven,
                DependencyType.Npm => ResolvingModuleType.Npm,
                DependencyType.Nuget => ResolvingModuleType.Nuget,
                DependencyType.Pip => ResolvingModuleType.Pip,
                DependencyType.Gradle => ResolvingModuleType.Gradle,
                DependencyType.Yarn => ResolvingModuleType.Yarn,
                DependencyType.Composer => ResolvingModuleType.Composer,
                DependencyType.Sbt => ResolvingModuleType.Sbt,
                DependencyType.Docker => ResolvingModuleType.Docker,
                DependencyType.Pnpm => ResolvingModuleType.Npm,
                DependencyType.Ivy => ResolvingModuleType.Ivy,
                DependencyType.CocoaPods => ResolvingModuleType.CocoaPods,
                DependencyType.Carthage => ResolvingModuleType.Carthage,
                DependencyType.SwiftPm => ResolvingModuleType.SwiftPm,
                DependencyType.GoModules => ResolvingModuleType.GoModules,
                DependencyType.RubyGems => ResolvingModuleType.RubyGems,
                DependencyType.Poetry => ResolvingModuleType.Poetry,
                _ => ResolvingModuleType.Unknown
            };
    }
}
