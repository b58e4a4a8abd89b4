using Autofac;
using Peldera.Infra;
using Peldera.SourceResolver.CommandExecution.Decorators;

namespace Peldera.SourceResolver.CommandExecution.Local;

/// <summary>
/// Registers the local ICommandExecutor. When cloud storage is configured, every command is also
/// recorded in the storage bucket by the WriteToS3 decorator.
/// </summary>
public sealed class LocalCommandExecutorRegistrar : Autofac.Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<ProcessManager>().As<IProcessManager>().InstancePerDependency();
        builder.RegisterType<LocalCommandExecutor>().As<ICommandExecutor>().InstancePerDependency();

        // Read at registration time, because it decides whether the decorator is registered.
        var s3Configuration = builder.RegisterConfiguration<IS3Configuration>();
        if (s3Configuration.UseCloudStorage)
        {
            builder.RegisterDecorator<WriteToS3, ICommandExecutor>();
        }
    }
}
