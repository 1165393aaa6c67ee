using System.Security.Cryptography;
using System.Text;

namespace WC.Utils
{
    public static class Hash
    {
        /// <summary>
        /// SHA-512 of the UTF-8 text as lowercase hex.
        /// </summary>
        public static string Sha512(string input) => Convert.ToHexStringLower(SHA512.HashData(Encoding.UTF8.GetBytes(input)));
    }
}
