/*
 * Reports an authentication server reply that could not be interpreted, quoting the raw response
 * text in the message.
 */
using System;

namespace ScaAppClient.Exceptions
{
    public sealed class UnexpectedAuthenticationResponseException : ScaAppClientException
    {
        public UnexpectedAuthenticationResponseException(string response, Exception innerException = null)
            : base($"Received an unexpected response from the authentication server (Response: {response})", innerException)
        {
        }
    }
}
