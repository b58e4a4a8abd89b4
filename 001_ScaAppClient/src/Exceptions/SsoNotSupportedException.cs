/*
 * Reports an unsupported single sign-on provider, with a message shaped like "SSO: X with type:
 * Y".
 */
using System;

namespace ScaAppClient.Exceptions
{
    public class SsoNotSupportedException : ScaAppClientException
    {
        public SsoNotSupportedException(string providerName, string authProviderType, Exception innerException = null)
            : base($"SSO: {providerName} with type: {authProviderType}", innerException)
        {
        }
    }
}
