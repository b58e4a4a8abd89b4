/*
 * Builds the module list by asking IGradleService for the project names under the working
 * directory. It resolves each name's build file and passes the resulting map to the shared
 * include/ignore filtering. Errors do not propagate: a FetchGradleProjectsException is logged as a
 * warning, any other exception as an error, and both return Maybe None.
 */
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Gradle.Exceptions;
using Peldera.SourceResolver.Gradle.Services;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.Gradle.ProjectBuilder;

public sealed class GradleProjectBuilder : BaseProjectBuilder
{
    public GradleProjectBuilder(
        IGradleService gradleService,
        IScanArgumentsProvider scanArgumentsProvider,
        IExtendedLogger logger)
        : base(
            gradleService,
            scanArgumentsProvider, 
            logger)
    {
    }

    public override int Order => 0;

    public override async Task<Maybe<GradleProject>> GetProjectModules(
        string projectDirectory, 
        string basePath, 
        string settingsPath, 
        bool useWrapper = false)
    {
        try
        {
            // basePath is relative to projectDirectory; for example '/repo' and 'app' give
            // '/repo/app', which is passed to GetGradleProjects.
            var workingDirectory = Path.Join(projectDirectory, basePath);
            var projects = await GradleService.GetGradleProjects(workingDirectory, useWrapper);
            var modules = new Dictionary<string, string>();
            
            foreach (var project in projects)
            {
                // A project whose build file cannot be resolved is skipped with a warning rather
                // than ending the loop.
                await TryAddManifestFile(
                    projectDirectory,
                    workingDirectory,
                    useWrapper,
                    project,
                    modules);
            }
            
            return (await ManageModules(projectDirectory, useWrapper, workingDirectory, modules)).ToMaybe();
        }
        catch (FetchGradleProjectsException e)
        {
            Logger.Warning(e.Message, e);
            return Maybe<GradleProject>.None;
        }
        catch (Exception e)
        {
            Logger.Error("Unexpected exception occured while building project.", e);
            return Maybe<GradleProject>.None;
        }
    }
}
