using DORDETEC;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace DORDETEC
{
    /// <summary>
    /// Cryptographic API.
    /// </summary>

    public static class Crypto
    {
        private static readonly ComputeHashStringDictionaryComparer ComputeHashStringDictionaryComparerInstance = new ComputeHashStringDictionaryComparer();
        private static readonly byte[] HeaderBytes = Encoding.UTF8.GetBytes("SJS-HEAD");
        private static readonly byte[] SeparatorBytes = new byte[] { 0 };
        private static readonly byte[] FooterBytes = Encoding.UTF8.GetBytes("SJS-FOOT");

        /// <summary>
        /// Compute hash of data.
        /// </summary>
        /// <param name="bytes">Data to hash.</param>
        /// <returns>Hash string.</returns>
        public static string ComputeHashString(byte[] bytes)
        {
            using (MD5 md5 = MD5.Create())
            {
                // Returns a lowercase hex MD5 digest of 32 characters.
                byte[] digest = md5.ComputeHash(bytes);
				return ToHexString (digest);
            }
        }

        /// <summary>
        /// Compute hash from string data.
        /// </summary>
        /// <param name="str">String data to hash.</param>
        /// <returns>Hash string.</returns>
        public static string ComputeHashString(string str)
        {
            return ComputeHashString(Encoding.UTF8.GetBytes(str));
        }

        private class ComputeHashStringDictionaryComparer : IComparer<KeyValuePair<string, string>>
        {
            public int Compare(KeyValuePair<string, string> x, KeyValuePair<string, string> y)
	        {
                return string.Compare(x.Key, y.Key, StringComparison.Ordinal);
	        }
        }

        /// <summary>
        /// Compute hash from a dictionary.
        /// </summary>
        /// <param name="dictionary">Dictionary.</param>
        /// <param name="salt">Additional salt data to add to the end before hashing.</param>
        /// <returns>Hash string.</returns>
        public static string ComputeHashString(IEnumerable<KeyValuePair<string, string>> dictionary, string salt = null)
        {
            // Pairs are sorted by ordinal key, so input order never changes the hash. Duplicate
            // keys keep an unstable relative order.
            List<KeyValuePair<string, string>> sortedPairs = new List<KeyValuePair<string, string>>(dictionary);
			sortedPairs.Sort(ComputeHashStringDictionaryComparerInstance);

            using (MemoryStream ms = new MemoryStream())
            {
                //
                // Header is span all buffer hashing.
                //
                ms.Write(HeaderBytes, 0, HeaderBytes.Length);

                for (int index = 0; index < sortedPairs.Count; index++)
                {
                    // The zero byte goes only between pairs, not between a key and its value. So
                    // "ab"+"c" and "a"+"bc" produce the same bytes.
                    if (index > 0)
                        ms.Write(SeparatorBytes, 0, SeparatorBytes.Length);

                    var pair = sortedPairs[index];

                    //
                    // Include both key and value in blob to make it a little harder to hash collide.
                    //
                    byte[] keyBytes = Encoding.UTF8.GetBytes(pair.Key);
                    ms.Write(keyBytes, 0, keyBytes.Length);

                    // A null value throws here.
                    byte[] valueBytes = Encoding.UTF8.GetBytes(pair.Value);
                    ms.Write(valueBytes, 0, valueBytes.Length);
                }

                //
                // Footer is spans all buffer hashing.
                //
                ms.Write(FooterBytes, 0, FooterBytes.Length);

                // The salt is appended after the footer. A null or empty salt hashes the same as
                // having none.
                if (!string.IsNullOrEmpty(salt))
                {
                    byte[] saltBytes = Encoding.UTF8.GetBytes(salt);
                    ms.Write(saltBytes, 0, saltBytes.Length);
                }
                //
                // Hash concatenated blob.
                //
                return ComputeHashString(ms.ToArray());
            }
        }

        /// <summary>
        /// Validate hash value of dictionary.
        /// </summary>
        /// <param name="dictionary">Dictionary.</param>
        /// <param name="signature">Hash generated for the dictionary.</param>
        /// <param name="salt">Additional salt data that is used to compute hash.</param>
        /// <returns>True if given signature is the hash value of the dictionary.</returns> 
        public static bool IsDictionarySignatureValid(IEnumerable<KeyValuePair<string, string>> dictionary, string signature, string salt = null)
        {
            // The comparison is ordinal and case-sensitive, so an uppercase hex signature fails.
            return ComputeHashString(dictionary, salt) == signature;
        }

        private static string ToHexString(byte[] bytes)
        {
            StringBuilder s = new StringBuilder();
            for (int i = 0; i < bytes.Length; i++)
                s.Append(bytes[i].ToString("x2"));
            return s.ToString();
        }
    }
}
