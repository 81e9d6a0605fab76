/*
 * Turns strings or byte arrays into hex digest strings with either fast non-cryptographic xxHash3
 * or SHA-256; string overloads trim and normalize line endings first, so texts differing only in
 * outer whitespace or newline style hash alike.
 */
using System;
using System.Security.Cryptography;
using System.Text;

#nullable enable

namespace Mimedor.BralaVo.CrossCutting
{
    public static class HashingHelper
    {
        /// <summary>
        /// From https://www.nuget.org/packages/Standart.Hash.xxHash
        /// </summary>
        public static string InsecureHash(string s, string replaceLineEndings = "\n")
        {
            // Lowercase hex of the 64-bit result, zero-padded to at least eight digits.
            return Standart.Hash.xxHash.xxHash3.ComputeHash(s.Trim().ReplaceLineEndings(replaceLineEndings)).ToString("x8");
        }

        /// <summary>
        /// From https://www.nuget.org/packages/Standart.Hash.xxHash
        /// </summary>
        public static string InsecureHash(byte[] data)
        {
            return Standart.Hash.xxHash.xxHash3.ComputeHash(data, data.Length).ToString("x8");
        }

        public static string SecureHash(string s, string replaceLineEndings = "\n")
        {
            // ASCII encoding turns each non-ASCII character into '?'; output is uppercase hex.
            return Convert.ToHexString(SHA256.HashData(Encoding.ASCII.GetBytes(s.Trim().ReplaceLineEndings(replaceLineEndings))));
        }

        public static string SecureHash(byte[] data)
        {
            // Bytes are hashed as given, with no trimming or line-ending normalization.
            return Convert.ToHexString(SHA256.HashData(data));
        }
    }
}
