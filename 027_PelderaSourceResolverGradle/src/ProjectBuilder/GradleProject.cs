/*
 * Modules kept for scanning and modules dropped by the ignore list; Empty gives two empty
 * sequences.
 */
using Peldera.Infra;
using Peldera.SourceResolver.Gradle.Models;

namespace Peldera.SourceResolver.Gradle.ProjectBuilder;

public sealed record GradleProject(
    IEnumerable<GradleModule> IncludedModules,
    IEnumerable<GradleModule> ExcludedModules)
{
    public static GradleProject Empty() =>
        new(Enumerable.Empty<GradleModule>(), Enumerable.Empty<GradleModule>());
}
