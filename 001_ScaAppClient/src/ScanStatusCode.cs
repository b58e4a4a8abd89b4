/*
 * Scan states with explicit values. Failed is zero, so a default status reads as Failed.
 */
namespace ScaAppClient
{
    public enum ScanStatusCode
    {
        Failed = 0,
        Done = 1,
        Scanning = 2,
        Unknown = 3
    }
}
