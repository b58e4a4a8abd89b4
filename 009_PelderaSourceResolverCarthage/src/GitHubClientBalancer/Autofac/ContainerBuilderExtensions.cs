using Autofac;
using Peldera.Infra;

namespace Peldera.SourceResolver.GitHubClientBalancer.Autofac;

public static class ContainerBuilderExtensions
{
    /// <summary>
    /// Registers the GitHub client balancer and its configuration, read from environment
    /// variables (GithubToken, GithubApiUrl).
    /// </summary>
    public static ContainerBuilder RegisterGithubClientBalancer(this ContainerBuilder builder)
    {
        builder.RegisterConfiguration<IGithubClientBalancerConfiguration>();
        builder.RegisterType<GithubClientBalancer>().As<IClientBalancer<GithubServiceClient>>().InstancePerLifetimeScope();
        return builder;
    }
}
