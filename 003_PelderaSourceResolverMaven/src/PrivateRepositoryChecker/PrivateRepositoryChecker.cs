/*
 * Decides whether a Maven project uses a repository that cannot be reached. A Maven command writes
 * the project's resolved repository URLs as JSON into a randomly named file, and these are read
 * through RepositoriesDto. The method returns true at the first URL that is malformed or fails the
 * HTTP check. The temporary local repository folder and the output file are disposed in a finally
 * block. A failed Maven run or unreadable output counts as having no private repositories.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.Extensions;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;
using Peldera.SourceResolver.Infrastructure.UserContextConfiguration;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.SourceResolver.Maven.CommandExecutor;
using Peldera.SourceResolver.Maven.CommandGenerator;
using Peldera.SourceResolver.Maven.PrivateRepositoryChecker.Dto;
using RestSharp;
using IRestClient = Peldera.SourceResolver.Infrastructure.HttpRequests.IRestClient;

namespace Peldera.SourceResolver.Maven.PrivateRepositoryChecker;

internal sealed class PrivateRepositoryChecker : IPrivateRepositoryChecker
{
    private readonly IOperatingSystemProvider _operatingSystemProvider;
    private readonly IMavenCommandExecutor _mavenCommandExecutor;
    private readonly IMavenCommandGenerator _commandGenerator;
    private readonly IUserContext _userContext;
    private readonly IRestClient _restClient;
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;

    public PrivateRepositoryChecker(
        IOperatingSystemProvider operatingSystemProvider,
        IMavenCommandExecutor mavenCommandExecutor,
        IUserContextProvider userContextProvider,
        IMavenCommandGenerator commandGenerator,
        IRestClient restClient,
        IFileSystem fileSystem, IExtendedLogger logger)
    {
        _userContext = userContextProvider.GetUserContext();
        _operatingSystemProvider = operatingSystemProvider;
        _mavenCommandExecutor = mavenCommandExecutor;
        _commandGenerator = commandGenerator;
        _restClient = restClient;
        _fileSystem = fileSystem;
        _logger = logger;
    }

    /// <summary>
    /// will run Maven command to read the resolved repositories
    /// and check with a HTTP request if the repositories are accessible through anonymous.
    /// The command uses both the project build system and maven defaults
    /// https://maven.apache.org/pom.html#Repositories
    ///
    /// This way we don't have to go through parsers logic (yaml, pom, gradle, etc.)
    /// And the check is the most accurate
    /// </summary>
    /// <param name="workingDirectory">TE base working directory</param>
    /// <param name="relativeFilePath">relative path of the file we scan</param>
    /// <returns></returns>
    public async Task<bool> HasPrivateRepositories(string workingDirectory, string relativeFilePath)
    {
        // Its Path goes into the command arguments, and the folder is disposed in the finally
        // below, so it does not outlive the check.
        DisposableFolder localRepositoryFolder =
            MavenResolution.GetLocalRepository(workingDirectory, _logger, _fileSystem, _operatingSystemProvider);

        // A random name under the working directory, deleted in the finally whatever the outcome.
        string outputFile = _fileSystem.Path.Combine(workingDirectory, _userContext.GetRandomFileName());
        Disposable disposableOutputFile = new Disposable(() =>
        {
            _fileSystem.DeleteFile(outputFile, _logger);
        }, _logger);

        try
        {
            string args = _commandGenerator.BuildResolveRepositoriesNativeApiArgs(relativeFilePath, localRepositoryFolder.Path, outputFile);
            CommandResult result = await _mavenCommandExecutor.InvokeCliService(workingDirectory, args);

            // A failed command only logs its result and returns false, so the caller carries on as
            // if every repository were public.
            if (!result.Success)
            {
                _logger.Warning($"Fail to retrieve repositories for: {relativeFilePath}. Continue with normal flow", args: new
                {
                    result.Error,
                    result.Output,
                    result.ExitCode
                });

                return false;
            }

            IEnumerable<string> repositories = GetRepositories(outputFile);

            // Checking stops at the first hit. A malformed URL counts as private without any
            // request being made.
            foreach (string repository in repositories)
            {
                bool isInvalidUrl = repository.IsInvalidUrl(_logger);
                if (!isInvalidUrl)
                {
                    isInvalidUrl = await _restClient.IsUrlUnreachableWithTimeout(ValidateHttpResponse, _logger, repository);
                }

                if (isInvalidUrl)
                {
                    return true;
                }
            }

            return false;
        }
        finally
        {
            disposableOutputFile.Dispose();
            localRepositoryFolder.Dispose();
        }
    }

    /// <summary>
    /// Predicate given to IsUrlUnreachableWithTimeout: any response RestSharp does not mark
    /// successful, such as a 401, a 404 or a transport failure, yields true. The string parameter
    /// is ignored.
    /// </summary>
    private static bool ValidateHttpResponse(IRestResponse response, string _)
    {
        return !response.IsSuccessful;
    }

    private IEnumerable<string> GetRepositories(string filePath)
    {
        RepositoriesDto? result;
        try
        {
            string data = _fileSystem.ReadFile(filePath, _logger);

            _logger.Debug($"Response data from maven resolver library: {data}");

            // Expects a JSON object whose Repositories property is an array of strings.
            result = Newtonsoft.Json.JsonConvert.DeserializeObject<RepositoriesDto>(data);
        }
        catch (Exception ex)
        {
            _logger.Warning($"Could not read the resolved repositories from '{filePath}': {ex}", ex);

            return Enumerable.Empty<string>();
        }

        // Empty in three cases: the deserializer returns null (for example for the JSON text
        // null), Repositories is null, or reading or parsing threw.
        return result?.Repositories ?? Enumerable.Empty<string>();
    }
}
