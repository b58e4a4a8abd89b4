using Peldera.Infra;

namespace Peldera.SourceResolver.CommandExecution.Container
{
    /// <summary>
    /// Representing IContainerConfig
    /// </summary>
    public interface IContainerConfig
    {
        /// <summary>
        /// Gets a value indicating whether the container is Kubernetes-based.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is kubernetes; otherwise, <c>false</c>.
        /// </value>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = false)]
        bool IsKubernetes { get; set; }

        /// <summary>
        /// PLR ECR for SourceResolver.
        /// </summary>
        /// <value>
        /// The SourceResolver ECR.
        /// </value>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string SourceResolverEcr { get; }
    }
}
