/*
 * Reports a failed project update with the caller's message and underlying cause.
 */
using System;

namespace ScaAppClient.Exceptions
{
    public sealed class ProjectUpdateException : ScaAppClientException
    {
        public ProjectUpdateException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
