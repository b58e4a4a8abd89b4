using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Peldera.FileHashing.Extensions
{
    public static class ByteArrayExtensions
    {
        /// <summary>
        /// SHA-1 of the bytes, as lower-case hex.
        /// </summary>
        public static string CalculateSha1(this byte[] value) =>
            Convert.ToHexStringLower(SHA1.HashData(value));

        /// <summary>
        /// The bytes read as UTF-8 text (file content handed to the script cleaners).
        /// </summary>
        public static string ToString(IReadOnlyCollection<byte> value) =>
            Encoding.UTF8.GetString(value as byte[] ?? value.ToArray());
    }
}
