/*
 * Each failure kind has an explicit number, so inserting or reordering members never shifts an
 * existing code.
 */
namespace ScaResolver;

public enum ErrorCodes
{
    AuthenticationFailure = 3,
    InternalError = 4,
    ParsingError = 5,
    ExceededVulnerabilitySeverityThreshold = 6,
    InsufficientPermissions = 7,
    BreakBuild = 8,
    PackageManagerError = 9,
    ConfigurationNotSupported = 10
}
