/*
 * Loads T from environment variables during registration, so a missing required value throws
 * before the container is built; that one instance is then registered as a singleton and returned.
 */
using Autofac;

namespace Peldera.Infra;

public static class AutofacConfigurationExtensions
{
    public static T RegisterConfiguration<T>(this ContainerBuilder containerBuilder)
        where T : class
    {
        var config = new ConfigurationProvider().LoadFromEnvironmentVariables<T>();
        containerBuilder.RegisterInstance(config).As<T>().SingleInstance();
        return config;
    }
}
