using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

namespace Peldera.SourceResolver.CommandExecution.Container.ContainerManagement
{
    /// <summary>
    /// Interface representing IPackageManagerImageProvider.
    /// </summary>
    public interface IPackageManagerImageProvider
    {
        /// <summary>
        /// Gets the package manager container image.
        /// </summary>
        /// <param name="executionEnvironment">The execution environment.</param>
        /// <returns>Package manager specific image.</returns>
        string GetPackageManagerImage(ExecutionEnvironment executionEnvironment);
    }
}
