/*
 * Stand-in for the maker's logging library: the Autofac module hook, the APM hook (a no-op here:
 * there is no APM agent) and the log enricher.
 */
using Autofac;
using Microsoft.AspNetCore.Builder;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Logger;

namespace Peldera.Logging.Abstractions.Extensions
{
    internal static class Namespace
    {
    }
}

namespace Peldera.Logging.Abstractions.Enriching
{
    public interface IExtendedLoggerEnricher
    {
        void Enrich(object properties);
    }

    /// <summary>Keeps the last values given, so later log lines of the scan can carry them.</summary>
    public sealed class ExtendedLoggerEnricher : IExtendedLoggerEnricher
    {
        public object Properties { get; private set; }

        public void Enrich(object properties) => Properties = properties;
    }
}

namespace Peldera.Logging.Autofac.Extensions
{
    public static class ContainerBuilderExtensions
    {
        public static ContainerBuilder RegisterExtendedLoggerModule(this ContainerBuilder builder)
        {
            builder.Register(_ => LogManager.GetLogger(typeof(IExtendedLogger))).As<IExtendedLogger>().IfNotRegistered(typeof(IExtendedLogger));
            builder.RegisterType<Abstractions.Enriching.ExtendedLoggerEnricher>().As<Abstractions.Enriching.IExtendedLoggerEnricher>().SingleInstance()
                .IfNotRegistered(typeof(Abstractions.Enriching.IExtendedLoggerEnricher));
            return builder;
        }
    }
}

namespace Peldera.Logging.Apm.Extensions
{
    public static class ApmExtensions
    {
        public static IApplicationBuilder UseApm(this IApplicationBuilder builder, object configuration, bool enabled) => builder;
    }
}
