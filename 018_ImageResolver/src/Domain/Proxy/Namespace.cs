namespace ImageResolver.Domain.Proxy
{
    // Imported by ResolutionResultFormatHandler; nothing in it is used. Syft reads the proxy from
    // the inherited HTTP(S)_PROXY environment variables.
    internal static class Namespace
    {
    }
}
