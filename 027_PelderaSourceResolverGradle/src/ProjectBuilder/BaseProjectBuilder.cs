/*
 * Shared base for Gradle project builders. Each subclass collects a map from module name to build
 * file and passes it to ManageModules, which filters the map with scan arguments read once at
 * construction. When an include list is set, only those modules are kept, and names missing from
 * the map are resolved through IGradleService. Otherwise modules on the ignore list are removed
 * and reported as excluded. Subclasses also use TryAddManifestFile to resolve a module's build
 * file and add it without overwriting an existing entry.
 */
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Gradle.Models;
using Peldera.SourceResolver.Gradle.Services;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.Gradle.ProjectBuilder;

public abstract class BaseProjectBuilder : IProjectBuilder
{
    protected readonly IGradleService GradleService;
    protected readonly IExtendedLogger Logger;
    private readonly IScanArguments _scanArguments;

    public abstract int Order { get; }

    public abstract Task<Maybe<GradleProject>> GetProjectModules(
        string projectDirectory, string basePath, string settingsPath, bool useWrapper = false);
    
    protected BaseProjectBuilder(
        IGradleService gradleService,
        IScanArgumentsProvider scanArgumentsProvider,
        IExtendedLogger logger)
    {
        GradleService = gradleService;
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        Logger = logger;
    }

    protected async Task<GradleProject> ManageModules(
        string projectDirectory,
        bool useWrapper,
        string workingDirectory,
        IDictionary<string, string> modules)
    {
        // Stays empty when an include list is given, so excluded modules are reported only on the
        // ignore-list path.
        IDictionary<string, string> excludedModules = new Dictionary<string, string>();
        
        if (_scanArguments.GradleModulesToInclude.IsNullOrEmpty())
        {
            excludedModules = RemoveUnwantedModules(_scanArguments, modules);
        }
        else
        {
            // The include list takes priority; the ignore list is not applied at all in this
            // branch.
            modules = await GetIncludedModules(projectDirectory, workingDirectory, modules, useWrapper);
        }
        
        return new GradleProject(
            modules.Select(x => new GradleModule(x.Key, x.Value)),
            excludedModules.Select(x => new GradleModule(x.Key, x.Value)));
    }

    private static IDictionary<string, string> RemoveUnwantedModules(
        IScanArguments scanArguments, 
        IDictionary<string, string> modules)
    {
        var removedModules = new Dictionary<string, string>();

        if (scanArguments.GradleModulesToIgnore.IsNullOrEmpty())
        {
            return removedModules;
        }

        foreach (var moduleToIgnore in scanArguments.GradleModulesToIgnore)
        {
            // Ignored names that are absent are skipped. For example, ignoring ':a' when the
            // modules are ':a' and ':b' leaves ':b' and returns only ':a'.
            if (!modules.TryGetValue(moduleToIgnore, out var manifestFile))
            {
                continue;
            }
            
            // Removes the entry from the dictionary passed in, so the caller's map loses the
            // ignored modules.
            if (modules.Remove(moduleToIgnore))
            {
                removedModules.Add(moduleToIgnore, manifestFile);
            }
        }

        return removedModules;
    }

    private async Task<Dictionary<string, string>> GetIncludedModules(string projectDirectory, string workingDirectory, IDictionary<string, string> modules, bool useWrapper)
    {
        var filteredModules = new Dictionary<string, string>();
        
        // Keeps only the names on the include list. Each name absent from the discovered map is
        // looked up through the Gradle service and skipped with a warning if no build file is
        // found.
        foreach (var moduleToInclude in _scanArguments.GradleModulesToInclude)
        {
            if (modules.TryGetValue(moduleToInclude, out var manifestFile))
            {
                filteredModules.Add(moduleToInclude, manifestFile);
            }
            else
            {
                await TryAddManifestFile(projectDirectory, workingDirectory, useWrapper, moduleToInclude, filteredModules);
            }
        }

        return filteredModules;
    }

    protected async Task TryAddManifestFile(
        string projectDirectory,
        string workingDirectory,
        bool useWrapper,
        string moduleName,
        Dictionary<string, string> modules)
    {
        var manifestFile = await GradleService.GetBuildFile(
            workingDirectory,
            projectDirectory,
            moduleName,
            useWrapper);
                
        // A blank result means the service found no build file, so the module is left out.
        if (string.IsNullOrWhiteSpace(manifestFile))
        {
            Logger.Warning($"Skipping module: {moduleName}, could not find manifest file");
            return;
        }
                
        // TryAdd keeps the first build file recorded for a name; a later duplicate is only logged.
        if (!modules.TryAdd(moduleName, manifestFile))
        {
            Logger.Warning($"There is already a module with name: {moduleName}. Manifest file: {manifestFile} will not be added");
        }
    }
}
