namespace Peldera.SourceResolver.CommandExecution.Container.CommandsFactory
{
    /// <summary>
    /// This interface is responsible for converting string commands into container commands.
    /// </summary>
    public interface IContainerCommandsFactory
    {
        /// <summary>
        /// Creates a command string to execute within a container.
        /// </summary>
        /// <param name="containerName">The container name.</param>
        /// <param name="commandToExecute">The command to be executed.</param>
        /// <returns>The container command string.</returns>
        string CreateExecuteCommand(string containerName, string commandToExecute);
    }
}
