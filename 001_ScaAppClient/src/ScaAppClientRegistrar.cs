/*
 * Autofac module that wires the client library into a container. It registers the configuration
 * object it was given, pulls in the access-control registrations, and registers each service
 * client against its interface as a single instance. As a result, one RestClientService, and
 * through it one proxy and authorization setup, is shared by every client that depends on it.
 */
using System.Reflection;
using Autofac;
using ScaAppClient.FileSystem;
using ScaAppClient.ServiceClients.AccessControl;
using ScaAppClient.ServiceClients.PolicyManagement;
using ScaAppClient.ServiceClients.ProjectManagement;
using ScaAppClient.ServiceClients.RiskReport;
using ScaAppClient.ServiceClients.ScanService;
using ScaAppClient.ServiceClients.Settings;
using Module = Autofac.Module;
using ScaAppClient.ServiceClients.ReportExporter;

namespace ScaAppClient
{
    public sealed class ScaAppClientRegistrar : Module
    {
        private readonly IScaAppClientConfiguration _scaAppClientConfiguration;

        public ScaAppClientRegistrar(IScaAppClientConfiguration scaAppClientConfiguration)
        {
            _scaAppClientConfiguration = scaAppClientConfiguration;
        }

        protected override void Load(ContainerBuilder builder)
        {
            // The existing configuration instance is registered as the interface and also as its
            // concrete type, so either can be injected.
            builder.RegisterInstance(_scaAppClientConfiguration).As<IScaAppClientConfiguration>().AsSelf();

            // The access-control client used by RestClientService and ScaAppClient comes from this
            // nested module.
            builder.RegisterModule<AccessControlRegistrar>();

            // With SingleInstance, each service client below is created once per container and
            // reused for every resolve.
            builder.RegisterType<RestClientService>().As<IRestClientService>().SingleInstance();
            builder.RegisterType<ScanRunnerClient>().As<IScanRunnerClient>().SingleInstance();
            builder.RegisterType<RiskManagementServiceClient>().As<IRiskManagementServiceClient>().SingleInstance();
            builder.RegisterType<ProjectManagementServiceClient>().As<IProjectManagementServiceClient>().SingleInstance();
            builder.RegisterType<PolicyManagementServiceClient>().As<IPolicyManagementServiceClient>().SingleInstance();
            builder.RegisterType<RiskReportExporterService>().As<IRiskReportExporter>().SingleInstance();
            builder.RegisterType<ReportFileSystemHelper>().As<IRiskReportFileSystemHelper>().SingleInstance();
            builder.RegisterType<SettingsServiceClient>().As<ISettingsServiceClient>().SingleInstance();
            builder.RegisterType<BffServiceClient>().As<IBffServiceClient>().SingleInstance();
        }
    }
}
