/*
 * The three origins a scan can have; values run from zero in declaration order.
 */
namespace ScaAppClient
{
    public enum ScanOrigin
    {
        Zip,
        Github,
        Cli
    }
}
