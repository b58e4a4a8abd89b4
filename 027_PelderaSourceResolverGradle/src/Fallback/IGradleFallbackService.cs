/*
 * Contract that generates fallback Gradle or Maven projects for a set of modules from project and
 * working directories, and asynchronously checks for an Android project.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Peldera.SourceResolver.Gradle.Models;

namespace Peldera.SourceResolver.Gradle.Fallback;

public interface IGradleFallbackService
{
    Task GenerateFallbackProject(string projectDirectory, string workingDirectory,
        IEnumerable<GradleModule> modules);

    Task GenerateFallbackMaven(string projectDirectory, string workingDirectory,
        IEnumerable<GradleModule> modules);

    Task<bool> IsAndroidProject(string workingDirectory);
}
