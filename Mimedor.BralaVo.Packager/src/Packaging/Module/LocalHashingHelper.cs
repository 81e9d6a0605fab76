/*
 * Produces lowercase hex MD5 digests of text. CRLF line endings are turned into LF before hashing,
 * so a file hashes the same whichever line endings it was saved with.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Mimedor.BralaVo.Packager.Packaging.Module;

internal static class LocalHashingHelper
{
    /// <summary>
    /// Null or empty input returns an empty string instead of a digest.
    /// </summary>
    public static string InsecureHash(string input)
    {
        if (string.IsNullOrEmpty(input))
        {
            return string.Empty;
        }

        using var md5 = MD5.Create();
        var inputBytes = Encoding.UTF8.GetBytes(input.Replace("\r\n", "\n"));
        var hashBytes = md5.ComputeHash(inputBytes);
        return ToLowerHex(hashBytes);
    }

    public static string InsecureHashFromFile(string path)
    {
        return InsecureHash(File.ReadAllText(path));
    }
    
    /// <summary>
    /// Writes two hex digits per byte, so a 16-byte MD5 digest becomes 32 characters.
    /// </summary>
    static string ToLowerHex(byte[] bytes)
    {
        var sb = new StringBuilder(bytes.Length * 2);
        for (var i = 0; i < bytes.Length; i++)
        {
            sb.Append(bytes[i].ToString("x2"));
        }
        return sb.ToString();
    }
}
