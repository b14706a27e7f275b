// Stand-in for ESBasic (served by no registry): the password hash the client sends.
using System;
using System.Security.Cryptography;
using System.Text;

namespace ESBasic.Security
{
    public static class SecurityHelper
    {
        /// <summary>The MD5 of the UTF-8 text, as lower-case hex.</summary>
        public static string MD5String2(string source)
        {
            byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(source ?? ""));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }
    }
}
