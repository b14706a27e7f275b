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

namespace ESBasic.Security
{
    using System.Security.Cryptography;
    using System.Text;

    public enum DesStrategy
    {
        Des = 0,
        TripleDes = 1,
    }

    /// <summary>Encrypts messages with DES or triple DES under a key made from a text (the first bytes of its SHA-256); the key's first 8 bytes are the IV.</summary>
    public class DesEncryption
    {
        private readonly SymmetricAlgorithm algorithm;

        public DesEncryption(DesStrategy strategy, string key)
        {
            this.algorithm = strategy == DesStrategy.TripleDes ? (SymmetricAlgorithm)TripleDES.Create() : DES.Create();
            int size = this.algorithm.KeySize / 8;
            byte[] k = new byte[size];
            System.Array.Copy(SHA256.HashData(Encoding.UTF8.GetBytes(key ?? "")), k, size);
            this.algorithm.Key = k;
            byte[] iv = new byte[8];
            System.Array.Copy(k, iv, 8);
            this.algorithm.IV = iv;
        }

        public byte[] Encrypt(byte[] data)
        {
            lock (this.algorithm)
            {
                return this.algorithm.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
            }
        }

        public byte[] Decrypt(byte[] data)
        {
            lock (this.algorithm)
            {
                return this.algorithm.CreateDecryptor().TransformFinalBlock(data, 0, data.Length);
            }
        }
    }
}
