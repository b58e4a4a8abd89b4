namespace ScaResolver;

/// <summary>
/// Process exit codes; the failures share their numbers with <see cref="ErrorCodes"/>.
/// </summary>
public enum ExitCode
{
    Success = 0,
    AuthenticationFailed = ErrorCodes.AuthenticationFailure,
    Error = ErrorCodes.InternalError,
    ThresholdFailure = ErrorCodes.ExceededVulnerabilitySeverityThreshold,
    Forbidden = ErrorCodes.InsufficientPermissions,
    PolicyFailure = ErrorCodes.BreakBuild,
    TempFolderCreationFailure = 11
}
