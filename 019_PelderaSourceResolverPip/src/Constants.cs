/*
 * Shared constant: the environment variable name holding an HTTPS proxy.
 */
namespace Peldera.SourceResolver.Pip
{
    public static class Constants
    {
        public const string ProxyEnvVarName = "https_proxy";
    }
}
