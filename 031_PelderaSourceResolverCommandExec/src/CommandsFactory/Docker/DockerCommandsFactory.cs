using System.Diagnostics.CodeAnalysis;

using Peldera.SourceResolver.CommandExecution.Container.CommandsFactory;

namespace Peldera.SourceResolver.CommandExecution.Container.CommandsFactory.Docker
{
    /// <summary>
    /// This class is responsible for converting string commands into Docker container commands.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class DockerCommandsFactory : IContainerCommandsFactory
    {
        /// <summary>
        /// Creates a command string to execute within a Docker container.
        /// </summary>
        /// <param name="containerName">The container name.</param>
        /// <param name="commandToExecute">The command to be executed.</param>
        /// <returns>The Docker container command string.</returns>
        public string CreateExecuteCommand(string containerName, string commandToExecute)
        {
            // The container ID is looked up at run time by a name filter on docker ps. The command
            // is quoted so the host shell hands it to bash inside the container unchanged.
            return $"docker exec $(docker ps -q -f name={containerName}) bash -c {commandToExecute.WrapWithSingleQuotes()}";
        }
    }
}
