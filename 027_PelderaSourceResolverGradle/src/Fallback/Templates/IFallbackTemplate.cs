/*
 * Contract for asynchronously applying a template to file content and Gradle modules, given
 * project and working directories.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Peldera.SourceResolver.Gradle.Models;

namespace Peldera.SourceResolver.Gradle.Fallback.Templates;

public interface IFallbackTemplate
{
    Task ApplyTemplate(string projectDirectory, string workingDirectory, string fileContent, IEnumerable<GradleModule> modules);
}
