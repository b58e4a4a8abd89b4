/*
 * Reports a forbidden outcome, passing the message and optional inner exception unchanged.
 */
using System;

namespace ScaAppClient.Exceptions
{
    public class ForbiddenException : ScaAppClientException
    {
        public ForbiddenException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
