/*
 * Error kinds for MessageAccessException; the producer raises InvalidPath when the file to upload
 * does not exist.
 */
namespace Peldera.MessageAccessInfra.Exceptions;

public enum MessageAccessError
{
    Unspecified,
    InvalidPath
}
