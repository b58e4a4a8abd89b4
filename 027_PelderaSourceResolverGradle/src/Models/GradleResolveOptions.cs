/*
 * Holds the settings for one Gradle resolution run: whether to use the wrapper, the main build
 * file, and the modules that are included and left out. It is tagged with the GRADLE dependency
 * type and the GradleDependencyResolver name.
 */
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.Gradle.Models;

public sealed class GradleResolveOptions : ResolveOptions
{
    public bool UseGradleWrapper { get; set; }

    public string? MainGradle { get; }

    /// <summary>
    /// Has no setter, so it is always true.
    /// </summary>
    public bool IgnoreFailedPackages { get; } = true;

    public List<GradleModule> Modules { get; set; }

    public List<GradleModule> NotIncludedModules { get; set; }

    public GradleResolveOptions(bool useGradleWrapper, string? mainGradle, IEnumerable<GradleModule> modules, IEnumerable<GradleModule> notIncludedModules) : base(
        DependencyType.GRADLE, "GradleDependencyResolver")
    {
        UseGradleWrapper = useGradleWrapper;
        MainGradle = mainGradle;
        // A null sequence becomes an empty list, and any other sequence is copied into a new list,
        // so Modules is never null after construction.
        Modules = modules?.ToList() ?? new List<GradleModule>();
        NotIncludedModules = notIncludedModules?.ToList() ?? new List<GradleModule>();
    }
}
