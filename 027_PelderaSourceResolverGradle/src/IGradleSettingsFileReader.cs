/*
 * Contract for asynchronously reading a settings file as a sequence of strings and looking up a
 * module's custom build file name in that content.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Peldera.SourceResolver.Gradle.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.Gradle;

public interface IGradleSettingsFileReader
{
    Task<IEnumerable<string>> ReadSettingsFileContent(string path);
    string GetModuleCustomBuildFileName(IEnumerable<string> settingsFileContent, string moduleName);
}
