using Peldera.SourceResolver.CommandExecution.Container.ContainerManagement;
using Peldera.SourceResolver.CommandExecution.Container.CommandsFactory;

namespace Peldera.SourceResolver.CommandExecution.Container.CommandsFactory.Kubernetes
{
    /// <summary>
    /// This class is responsible for converting string commands into Kubernetes container commands.
    /// </summary>
    public sealed class KubernetesCommandsFactory : IContainerCommandsFactory
    {
        /// <summary>
        /// Creates a command string to execute within a Kubernetes container.
        /// </summary>
        /// <param name="containerName">The container name.</param>
        /// <param name="commandToExecute">The command to be executed.</param>
        /// <returns>The Kubernetes container command string.</returns>
        public string CreateExecuteCommand(string containerName, string commandToExecute)
        {
            // The pod is the one recorded by ContainerInitializer at startup and the container is
            // picked with -c. If Start failed, Name is empty and the pod name is missing from the
            // command.
            return $"kubectl exec {ContainerInitializer.Name} -c {containerName} -- bash -c {commandToExecute.WrapWithSingleQuotes()}";
        }
    }
}
