/*
 * Pairs two flags, one for capturing error and one for capturing output, and offers four factory
 * methods for their combinations. The struct builds a readable text form once in the constructor.
 * ToString returns that text, or "NoCapture" only for a default-initialized struct, whose text
 * field is null.
 */
namespace Peldera.SourceResolver.CommandExecution;

public readonly struct ProcessCapture
{
    private readonly string _stringRepresentation;
    public bool CaptureError { get; }
    public bool CaptureOutput { get; }

    /// Alternative to enums that allows for smarter
    /// composition (e.g. CaptureError | CaptureOutput)
    public ProcessCapture(bool captureError, bool captureOutput)
    {
        CaptureError = captureError;
        CaptureOutput = captureOutput;
        // Both() gives "CaptureError | CaptureOutput", Output() gives "CaptureOutput", and None()
        // gives an empty string rather than null.
        _stringRepresentation =
            (CaptureError ? "CaptureError" : "")
            + (CaptureError && CaptureOutput ? " | " : "")
            + (CaptureOutput ? "CaptureOutput" : "");
    }

    public static ProcessCapture Output() => new(false, true);

    public static ProcessCapture Error() => new(true, false);

    public static ProcessCapture Both() => new(true, true);

    public static ProcessCapture None() => new(false, false);

    /// <summary>
    /// None() stores an empty string here, so it prints empty, not "NoCapture".
    /// </summary>
    public override string ToString() => _stringRepresentation ?? "NoCapture";
}
