/*
 * Package managers and other module kinds a resolver can handle, with Unknown as the default
 * value.
 */
namespace Peldera.SourceResolver.PackageManagersDomain;

public enum ResolvingModuleType
{
    Unknown,
    Npm,
    Yarn,
    Bower,
    Maven,
    Nuget,
    Pip,
    Gradle,
    Composer,
    Sbt,
    Docker,
    Ivy,
    CocoaPods,
    Carthage,
    SwiftPm,
    GoModules,
    RubyGems,
    Poetry,
    Unity,
    Cpan
}
