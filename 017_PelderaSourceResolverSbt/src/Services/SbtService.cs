/*
 * Runs sbt in a project folder to write dependency graphs as .dot files, then turns them into
 * dependency trees. Before running, it declares the sbt-dependency-graph plugin in
 * project/plugins.sbt and writes proxy and resolver settings to .sbtopts. It then runs the compile
 * and test dependencyDot tasks, and a finally block writes both files back to the contents read at
 * the start. The .dot paths announced in the compile task's output give the folders to read. There
 * the compile and test graphs are parsed, test-only rows are flagged as development, and both .dot
 * files are deleted.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.ProxyBuilder;
using Peldera.SourceResolver.Sbt.Models;
using Peldera.Infra;

namespace Peldera.SourceResolver.Sbt.Services;

public sealed class SbtService : ISbtService
{
    private readonly IScanArguments _scanArguments;
    private readonly ISbtCommandExecutor _sbtCommandExecutor;
    private readonly IFileSystem _fileSystem;
    private readonly IProxyBuilder _proxyBuilder;
    private readonly IExtendedLogger _logger;
    private readonly CancellationToken _cancellationToken;
    /// <summary>
    /// Tasks supplied by the plugin that AddDependencyGraphPlugin declares; the test: prefix graphs
    /// the test configuration.
    /// </summary>
    private const string SbtDependenciesCommand = "sbt \"dependencyDot\"";
    private const string SbtDependenciesTestCommand = "sbt \"test:dependencyDot\"";
    /// <summary>
    /// Captures the path after "Wrote dependency graph to", skipping an opening quote and stopping
    /// at the next one: from '/p/target/dependencies-compile.dot' it takes
    /// /p/target/dependencies-compile.dot.
    /// </summary>
    private const string DotFileRegex = "Wrote dependency graph to \\'*(?<dot>[^\\']*)";

    public SbtService(
        ISbtCommandExecutor sbtCommandExecutor,
        IScanArgumentsProvider scanArgumentsProvider,
        IFileSystem fileSystem,
        IProxyBuilder proxyBuilder,
        ICancellationTokenProvider cancellationTokenProvider,
        IExtendedLogger logger)
    {
        _sbtCommandExecutor = sbtCommandExecutor;
        // The scan arguments and, below, the cancellation token are taken once here and reused for
        // every resolution.
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _fileSystem = fileSystem;
        _proxyBuilder = proxyBuilder;
        _logger = logger;
        _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();
    }

    public async Task<IEnumerable<DependencyServiceResolutionResult<SbtTextTreeRow>>> ResolveDependencies(
        string fullFilePath)
    {
        // Extra sbt parameters supplied for SBT by the scan are passed to both commands.
        _scanArguments.AdditionalScanArguments.TryGetValue(
            DependencyType.SBT, out var sbtAdditionalParameters);
        
        var dirPath = _fileSystem.Path.GetDirectoryName(fullFilePath) ?? string.Empty;
        var sbtOptsFile = _fileSystem.Path.Combine(dirPath, ".sbtopts");
        var pluginsFile = _fileSystem.Path.Combine(dirPath, "project", "plugins.sbt");
        
        // Both original contents are read before anything changes, so the finally block can put
        // them back even when a command throws.
        var contentSbtOpts = await _fileSystem.ReadFileAsync(sbtOptsFile, _logger, _cancellationToken);
        var pluginsContent = await _fileSystem.ReadFileAsync(pluginsFile, _logger, _cancellationToken);
        
        var proxyParameters = _proxyBuilder.GetProxy(_scanArguments.Proxies, true);
        IEnumerable<string> dotFilesPaths;
        try
        {
            await AddDependencyGraphPlugin(pluginsFile);
            await CreateFileSbtOpts(sbtOptsFile, contentSbtOpts, proxyParameters);
            var sbtDependenciesCommandOutput =
                await _sbtCommandExecutor.ExecuteCommand(dirPath, SbtDependenciesCommand, sbtAdditionalParameters);
            // This output is not parsed; the test graph is expected in the same folder as the
            // compile graph.
            await _sbtCommandExecutor.ExecuteCommand(dirPath, SbtDependenciesTestCommand, sbtAdditionalParameters);
            dotFilesPaths = GetDotFiles(sbtDependenciesCommandOutput);
        }
        finally
        {
            // Restoring happens before parsing; if the try block threw, the exception propagates
            // and no graphs are read.
            await _fileSystem.RestoreContentAsync(sbtOptsFile, contentSbtOpts, _logger, _cancellationToken);
            await _fileSystem.RestoreContentAsync(pluginsFile, pluginsContent, _logger, _cancellationToken);
        }

        return await GenerateSbtTextTree(dotFilesPaths);
    }

    private static IEnumerable<string> GetDotFiles(string text)
    {
        var result = new List<string>(0);
        var matches =
            Regex.Matches(text, DotFileRegex);
        // With no announced graph the list is empty and no results are produced.
        if (matches.Count < 1)
            return result;
        result = matches.Select(match =>
                match.Groups["dot"].Value)
            .ToList();

        return result;
    }

    private async Task<IEnumerable<DependencyServiceResolutionResult<SbtTextTreeRow>>> GenerateSbtTextTree(
        IEnumerable<string> dotFilesPaths)
    {
        var result = new List<DependencyServiceResolutionResult<SbtTextTreeRow>>();
        // Each path is reduced to its folder and duplicates are dropped, so compile and test files
        // in one folder give a single pass.
        var distinctDotPaths = dotFilesPaths.Select(GetDotFilePath)
            .Distinct();

        foreach (var dotFilePath in distinctDotPaths)
        {
            _logger.Info("Collecting dependencies from: " + dotFilePath);
            var dependenciesCompile = _fileSystem.Path.Combine(dotFilePath, "dependencies-compile.dot");
            var dependenciesTest = _fileSystem.Path.Combine(dotFilePath, "dependencies-test.dot");
            try
            {
                // The compile graph is parsed only to decide which test rows stay non-development;
                // the test result is the one kept.
                var compileTree = await GetDependencies(dependenciesCompile);
                var currentResolvedFile = await GetDependencies(dependenciesTest);
                SetDevDependencies(currentResolvedFile.Dependencies, compileTree.Dependencies);
                result.Add(currentResolvedFile);
            }
            catch (Exception e)
            {
                // GetDependencies already turns read and parse failures into a default result, so
                // this catch covers the other steps; the folder is skipped and the loop goes on.
                _logger.Warning("An error occured while parsing dependencies for path: " + dotFilePath, e);
            }
            finally
            {
                // Both .dot files are deleted whether or not parsing worked.
                _fileSystem.DeleteFile(dependenciesCompile, _logger);
                _fileSystem.DeleteFile(dependenciesTest, _logger);
            }
        }

        return result;
    }

    private string GetDotFilePath(string s)
    {
        return _fileSystem.Path.GetDirectoryName(s) ?? string.Empty;
    }

    /// <summary>
    /// Errors do not propagate: hierarchy errors log themselves, others are logged as warnings, and
    /// either way a default-constructed result is returned.
    /// </summary>
    private async Task<DependencyServiceResolutionResult<SbtTextTreeRow>> GetDependencies(
        string dotFilePath)
    {
        try
        {
            var fileContent = await _fileSystem.ReadFileAsync(dotFilePath,
                _logger, _cancellationToken);

            var answer = SbtTextTreeRow.Parse(fileContent);
            return answer;
        }
        catch (BuildDependenciesHierarchyException ex)
        {
            ex.Log(_logger);
            return new DependencyServiceResolutionResult<SbtTextTreeRow>();
        }
        catch (Exception e)
        {
            _logger.Warning("An error occured while parsing dependencies for file: " + dotFilePath, e);
            return new DependencyServiceResolutionResult<SbtTextTreeRow>();
        }
    }

    /// <summary>
    /// Sets the development dependency in the testDependencies list for the ones in compileDependencies
    /// </summary>
    /// <param name="testDependencies">Test dependencies</param>
    /// <param name="compileDependencies">Compile dependencies</param>
    private void SetDevDependencies(
        IEnumerable<SbtTextTreeRow> testDependencies,
        IEnumerable<SbtTextTreeRow> compileDependencies)
    {
        // Each test row is checked against the whole compile list; with compile holding a:b:1 and
        // test holding a:b:1 and junit:junit:4, only junit is marked.
        foreach (var dependency in testDependencies)
        {
            if (compileDependencies.Any(elem =>
                    elem.Compare(dependency)))
            {
                continue;
            }

            dependency.SetAsDevDependency();
        }
    }

    /// <summary>
    /// Writes the proxy parameters to the .sbtopts file, one per line, e.g.
    ///    -Dhttp.proxyHost=proxy.example
    ///    -Dhttp.proxyPort=8080
    ///    -Dhttps.proxyHost=proxy.example
    ///    -Dhttps.proxyPort=8080
    /// and, when partial results are resolved, enforces the Ivy resolver instead of Coursier.
    /// </summary>
    private async Task CreateFileSbtOpts(string fileName, string contentSbtOpts,
        string proxiesParameters)
    {
        if (!proxiesParameters.IsNullOrEmpty())
        {
            // Space-separated proxy parameters are written one per line, and this write holds only
            // those lines.
            await _fileSystem.WriteFileAsync(fileName, proxiesParameters.Replace(" ", "\n"), _cancellationToken);
        }

        // Without partial results the method stops here, and with no proxy either, .sbtopts is not
        // written at all.
        if (!_scanArguments.ShouldResolvePartialResults)
        {
            return;
        }

        _logger.Debug("Enforcing Ivy resolver for SBT");

        // The original content is used and the proxy lines are appended to it, so this second
        // write keeps the proxy lines written just above.
        var options = contentSbtOpts;
        // Existing settings are flipped in place; otherwise the flags are added to the content.
        if (options.Contains("Dsbt.ivy=false") || options.Contains("Dsbt.coursier=true"))
        {
            // For example, -Dsbt.ivy=false becomes -Dsbt.ivy=true; when either setting is present,
            // the values are only flipped and no flag is added.
            options = options.Replace("-Dsbt.ivy=false", "-Dsbt.ivy=true");
            options = options.Replace("-Dsbt.coursier=true", "-Dsbt.coursier=false");
        }
        else
        {
            // With empty original content and no proxies, the file becomes the two lines
            // -Dsbt.ivy=true and -Dsbt.coursier=false.
            options = (string.IsNullOrEmpty(contentSbtOpts) ? string.Empty : contentSbtOpts + Environment.NewLine)
                      + "-Dsbt.ivy=true"
                      + Environment.NewLine
                      + "-Dsbt.coursier=false";
        }

        if (!proxiesParameters.IsNullOrEmpty())
        {
            options = options + Environment.NewLine + proxiesParameters.Replace(" ", "\n");
        }

        // The final content is the original or adjusted options followed by the proxy lines, one
        // per line.
        await _fileSystem.WriteFileAsync(fileName, options, _cancellationToken);
    }

    /// <summary>
    /// Makes sure plugins.sbt declares sbt-dependency-graph, which supplies the dependencyDot
    /// tasks. A missing file is created with only that line, a file without the line gets it
    /// appended, and a file that already has it is not written.
    /// </summary>
    private async Task AddDependencyGraphPlugin(string pluginsFilePath)
    {
        var pluginsContent = await _fileSystem.ReadFileAsync(pluginsFilePath, _logger, _cancellationToken);
        if (!_fileSystem.File.Exists(pluginsFilePath))
        {
            _fileSystem.CreateFile(pluginsFilePath);
            pluginsContent = "addSbtPlugin(\"net.virtual-void\" % \"sbt-dependency-graph\" % \"0.10.0-RC1\")";
        } 
        else
        {
            if (!pluginsContent.Contains("addSbtPlugin(\"net.virtual-void\" % \"sbt-dependency-graph\" % \"0.10.0-RC1\")"))
                pluginsContent = pluginsContent + Environment.NewLine +
                                 "addSbtPlugin(\"net.virtual-void\" % \"sbt-dependency-graph\" % \"0.10.0-RC1\")";
            else return;
        }
        await _fileSystem.WriteFileAsync(pluginsFilePath, pluginsContent, _cancellationToken);
    }
}
