/*
 * Reports a failed project creation with the caller's message and underlying cause.
 */
using System;

namespace ScaAppClient.Exceptions
{
    public sealed class ProjectCreationException : ScaAppClientException
    {
        public ProjectCreationException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
