/*
 * Lists three run modes, with implicit values Online 0, Offline 1 and Upload 2.
 */
namespace ScaResolver.Verbs;

public enum ExecutionMode
{
    Online,
    Offline,
    Upload
}
