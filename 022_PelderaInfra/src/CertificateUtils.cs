/*
 * Finds a certificate by thumbprint in the local machine's personal store and uses its RSA key
 * pair to encrypt text to Base64 and decrypt it back. GetCertificate returns an independent copy
 * that its caller must dispose, which EncryptData and DecryptData do with using declarations. A
 * certificate that can't be found gives None rather than an exception.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Peldera.Infra
{
    public static class CertificateUtils
    {
        public static Maybe<X509Certificate2> GetCertificate(string certificateThumbprint)
        {
            Ensure.NotNullOrWhitespace(nameof(certificateThumbprint), certificateThumbprint);
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            var storeCertificates = store.Certificates;
            // validOnly is false, so expired or untrusted certificates still match.
            var x509Certificate2Collection = storeCertificates.Find(X509FindType.FindByThumbprint, certificateThumbprint, false);
            X509Certificate2 certificate = null;
            // Zero matches or more than one both leave certificate null, which becomes None.
            if (x509Certificate2Collection.Count == 1)
            {
                // The copy outlives the disposal of the found and store collections below.
                certificate = new X509Certificate2(x509Certificate2Collection[0]);
            }

            DisposeAll(x509Certificate2Collection);
            DisposeAll(storeCertificates);
            store.Close();
            return certificate.ToMaybe();
        }

        private static void DisposeAll(X509Certificate2Collection certificates)
        {
            foreach (var item in certificates)
            {
                item.Dispose();
            }
        }

        public static Maybe<string> EncryptData(string certificateThumbprint, string input)
        {
            Ensure.NotNullOrWhitespace(nameof(certificateThumbprint), certificateThumbprint);
            Ensure.NotNullOrWhitespace(nameof(input), input);
            var certificate = GetCertificate(certificateThumbprint);

            if (!certificate.HasValue)
            {
                return Maybe<string>.None;
            }

            using var certificateValue = certificate.Value;
            using var publicKey = certificate.Value.GetRSAPublicKey();
            var buffer = Encoding.UTF8.GetBytes(input);
            // Plaintext is UTF-8, encrypted with OAEP SHA-1 padding, and RSA limits its size: a
            // 2048-bit key takes at most 256 - 2*20 - 2 = 214 bytes, and longer input throws.
            return Convert.ToBase64String(publicKey.Encrypt(buffer, RSAEncryptionPadding.OaepSHA1)).ToMaybe();
        }

        public static Maybe<string> DecryptData(string certificateThumbprint, string input)
        {
            Ensure.NotNullOrWhitespace(nameof(certificateThumbprint), certificateThumbprint);
            Ensure.NotNullOrWhitespace(nameof(input), input);
            var certificate = GetCertificate(certificateThumbprint);

            if (!certificate.HasValue)
            {
                return Maybe<string>.None;
            }

            using var certificateValue = certificate.Value;
            // The certificate must carry its private key, and input must be Base64 made with the
            // same OAEP SHA-1 padding, or FromBase64String or Decrypt throws.
            using var privateKey = certificate.Value.GetRSAPrivateKey();
            var buffer = Convert.FromBase64String(input);
            var enc = privateKey.Decrypt(buffer, RSAEncryptionPadding.OaepSHA1);
            return Encoding.UTF8.GetString(enc).ToMaybe();
        }
    }
}
