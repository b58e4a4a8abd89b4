/*
 * Base of this client's exceptions; its protected constructor means only derived types construct
 * it.
 */
using System;

namespace ScaAppClient.Exceptions
{
    public class ScaAppClientException : Exception
    {
        protected ScaAppClientException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
