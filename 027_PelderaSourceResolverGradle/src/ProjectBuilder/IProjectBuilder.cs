/*
 * Contract that asynchronously yields a Maybe GradleProject from project, base and settings paths,
 * plus an ordering number.
 */
using System.Threading.Tasks;
using Peldera.Infra;

namespace Peldera.SourceResolver.Gradle.ProjectBuilder;

public interface IProjectBuilder
{
    Task<Maybe<GradleProject>> GetProjectModules(string projectDirectory, string basePath, string settingsPath, bool useWrapper = false);
    int Order { get; }
}
