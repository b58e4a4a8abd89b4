/*
 * Autofac module that registers AccessControlClient, SamlAuth, MasterAccessControlAuth and
 * AccessControlTokenParser as single instances under all their interfaces. AccessControlClient's
 * IEnumerable<IExternalAuth> receives every registration exposing that interface, and its token
 * state is shared across the container.
 */
using Autofac;
using ScaAppClient.ServiceClients.AccessControl.ExternalAuthentication;
using ScaAppClient.ServiceClients.AccessControl.TokenParser;

namespace ScaAppClient.ServiceClients.AccessControl;

public class AccessControlRegistrar : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<AccessControlClient>().AsImplementedInterfaces().SingleInstance();
        builder.RegisterType<SamlAuth>().AsImplementedInterfaces().SingleInstance();
        builder.RegisterType<MasterAccessControlAuth>().AsImplementedInterfaces().SingleInstance();
        builder.RegisterType<AccessControlTokenParser>().AsImplementedInterfaces().SingleInstance();
    }
}
