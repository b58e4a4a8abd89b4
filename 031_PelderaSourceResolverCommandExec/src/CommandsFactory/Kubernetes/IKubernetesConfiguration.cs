using Peldera.Infra;

namespace Peldera.SourceResolver.CommandExecution.Container.CommandsFactory.Kubernetes
{
    /// <summary>
    /// Representing the Kubernetes configuration.
    /// </summary>
    public interface IKubernetesConfiguration
    {
        /// <summary>
        /// Gets the image pull secret.
        /// </summary>
        /// <value>
        /// The image pull secret.
        /// </value>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string ImagePullSecret { get; }

        /// <summary>
        /// Gets the minimum number of nodes.
        /// </summary>
        /// <value>
        /// The minimum number of nodes.
        /// </value>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = 4)]
        int MinimumNodes { get; }
    }
}
