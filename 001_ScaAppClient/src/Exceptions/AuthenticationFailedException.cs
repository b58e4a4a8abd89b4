/*
 * Signals failed authentication against the authentication server. Each constructor starts with
 * the same fixed sentence and can wrap an optional inner exception.
 */
using System;
using System.Net;

namespace ScaAppClient.Exceptions
{
    public sealed class AuthenticationFailedException : ScaAppClientException
    {
        /// <summary>
        /// The status code appears by enum name, for example "(Code Unauthorized)".
        /// </summary>
        public AuthenticationFailedException(HttpStatusCode statusCode, Exception innerException = null)
            : base($"Failed to authenticate client with authentication server (Code {statusCode})", innerException)
        {
        }

        /// <summary>
        /// The caller's detail is appended after the fixed sentence.
        /// </summary>
        public AuthenticationFailedException(string message, Exception innerException = null)
            : base($"Failed to authenticate client with authentication server. {message}", innerException)
        {
        }

        public AuthenticationFailedException(Exception innerException = null)
            : base("Failed to authenticate client with authentication server.", innerException)
        {
        }
    }
}
