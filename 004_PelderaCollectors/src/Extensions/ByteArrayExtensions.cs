/*
 * Extension helpers on byte arrays for zeroing, checking leading bytes against FileSignatures,
 * decoding to text and formatting as hex. Null arrays are tolerated: Clear does nothing, the
 * signature checks return false, and the string helpers return null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using Peldera.Infra;

namespace Peldera.Collectors.Extensions
{
    public static class ByteArrayExtensions
    {
        /// <summary>
        /// Overwrites every byte with zero in place; the length is unchanged.
        /// </summary>
        public static void Clear(
            this byte[] byteArray)
        {
            if (byteArray is null)
                return;

            Array.Clear(byteArray, 0, byteArray.Length);
        }

        public static bool IsTarGz(
            this byte[] byteArray)
        {
            return StartsWithSignature(byteArray, FileSignatures.TarGzSignature);
        }

        public static bool IsDll(
            this byte[] byteArray)
        {
            return StartsWithSignature(byteArray, FileSignatures.DllSignature);
        }

        public static bool IsZip(
            this byte[] byteArray)
        {
            return StartsWithSignature(byteArray, FileSignatures.ZipSignature);
        }

        private static bool StartsWithSignature(
            IReadOnlyList<byte> fileBytes,
            byte[] fileSignature)
        {
            // A null buffer, or one shorter than the signature, cannot match; this also keeps the
            // indexed comparison below in range.
            if (fileBytes is null || fileBytes.Count < fileSignature.Length)
                return false;

            // True when no signature byte differs from the buffer byte at the same index; bytes
            // after the signature are not examined.
            return !fileSignature.Where((t, i) => t != fileBytes[i]).Any();
        }

        public static string GetString(this byte[] bytes)
        {
            return GetString(bytes, Encoding.UTF8);
        }

        public static string GetString(
            this byte[] bytes,
            Encoding encoding)
        {
            // The encoding is checked first, so a null encoding throws even when bytes is null.
            Ensure.NotNull(nameof(encoding), encoding);

            if (bytes is null)
                return null;

            return encoding.GetString(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Writes each byte as two uppercase hex digits, high nibble first, so the result is twice
        /// the array's length; an empty array gives an empty string.
        /// </summary>
        public static string GetHexString(this byte[] bytes)
        {
            if (bytes is null)
                return null;

            var chars = new char[bytes.Length * 2];

            byte nibble;
            for (int i = 0, j = 0; i < bytes.Length; i++)
            {
                nibble = (byte) (bytes[i] >> 4);
                // Values 0 to 9 count from '0' and 10 to 15 from 'A': for 0xAB the high nibble 10
                // gives 'A' and the low nibble 11 gives 'B'.
                chars[j++] = (char) (nibble > 9 ? nibble - 10 + 'A' : nibble + '0');

                nibble = (byte) (bytes[i] & 0x0F);
                chars[j++] = (char) (nibble > 9 ? nibble - 10 + 'A' : nibble + '0');
            }

            return new string(chars);
        }
    }
}
