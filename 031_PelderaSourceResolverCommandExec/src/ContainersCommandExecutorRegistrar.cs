/*
 * Wires container command execution into Autofac: the local executor, a container decorator around
 * it, the image provider with its configuration, and one commands factory chosen by whether the
 * host runs under Kubernetes.
 */
using Autofac;

using Peldera.Infra;
using Peldera.SourceResolver.CommandExecution.Container.CommandsFactory.Docker;
using Peldera.SourceResolver.CommandExecution.Container.CommandsFactory.Kubernetes;
using Peldera.SourceResolver.CommandExecution.Container.ContainerManagement;
using Peldera.SourceResolver.CommandExecution.Local;

namespace Peldera.SourceResolver.CommandExecution.Container
{
    /// <summary>
    /// Registers Container implementation of ICommandExecutor
    /// </summary>
    public sealed class ContainersCommandExecutorRegistrar : Autofac.Module
    {
        /// <summary>
        /// Add registrations to the container.
        /// </summary>
        /// <param name="builder">The builder.</param>
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterModule<LocalCommandExecutorRegistrar>();
            // Wraps the ICommandExecutor from the local module registered just before, so
            // ContainerCommandExecutor receives the local executor as its inner one and anyone
            // resolving ICommandExecutor gets the decorator.
            builder.RegisterDecorator<ContainerCommandExecutor, ICommandExecutor>();
            builder.RegisterType<PackageManagerImageProvider>()
                .AsImplementedInterfaces()
                .InstancePerDependency();
            builder.RegisterConfiguration<IPackageManagerImagesConfiguration>();
            RegisterCommandFactories(builder);
        }

        private static void RegisterCommandFactories(ContainerBuilder builder)
        {
            // Read from environment variables once, at module load, so the Docker or Kubernetes
            // choice is fixed for the container's lifetime.
            IContainerConfig config = new ConfigurationProvider().LoadFromEnvironmentVariables<IContainerConfig>();
            builder.RegisterInstance(config).AsImplementedInterfaces();

            if (config.IsKubernetes)
            {
                builder.RegisterConfiguration<IKubernetesConfiguration>();
                builder.RegisterType<KubernetesCommandsFactory>()
                    .AsImplementedInterfaces()
                    .InstancePerDependency();
            }
            else
            {
                builder.RegisterType<DockerCommandsFactory>()
                    .AsImplementedInterfaces()
                    .InstancePerDependency();
            }

            // As a single-instance IStartable, Start runs once when the container is built; its
            // Default-environment command passes through the decorator to the local executor.
            builder.RegisterType<ContainerInitializer>()
                .AsImplementedInterfaces()
                .SingleInstance();
        }
    }
}
