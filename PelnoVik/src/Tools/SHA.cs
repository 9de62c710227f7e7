/*
 * Returns the SHA-1 of the string's Encoding.Default bytes as 40 lowercase hex digits, so results
 * depend on the platform's default encoding.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace PelnoVik.Tools
{
    public class SHA
    {
        public static string sha1(String data)
        {
            SHA1 sha = SHA1.Create();
            byte[] hashData = sha.ComputeHash(System.Text.Encoding.Default.GetBytes(data));
            return BitConverter.ToString(hashData).Replace("-", "").ToLower();
        }
    }
}
