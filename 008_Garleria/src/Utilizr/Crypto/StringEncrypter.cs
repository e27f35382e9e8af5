using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Utilizr.Crypto
{
    /// <summary>
    /// Output is Base64 of a 16-byte salt, a 16-byte IV, then AES-CBC ciphertext with PKCS7
    /// padding.
    /// </summary>
    public static class StringEncrypter
    {
        private const int SALT_SIZE = 16;
        private const int IV_SIZE = 16;
        private const int KEY_SIZE = 32;
        private const int ITERATIONS = 10000;

        public static string EncryptString(string plainText, string passPhrase)
        {
            // A fresh salt and IV on every call, so the same input encrypts differently each time.
            byte[] salt = new byte[SALT_SIZE];
            byte[] iv = new byte[IV_SIZE];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
                rng.GetBytes(iv);
            }

            using (var aes = CreateAes(passPhrase, salt, iv))
            using (var output = new MemoryStream())
            {
                // Salt and IV go in the clear ahead of the ciphertext; DecryptString reads them
                // back from those fixed offsets.
                output.Write(salt, 0, salt.Length);
                output.Write(iv, 0, iv.Length);
                // Disposing the CryptoStream writes the final padded block, so ToArray must come
                // after this block closes.
                using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] plain = Encoding.UTF8.GetBytes(plainText);
                    crypto.Write(plain, 0, plain.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        public static string DecryptString(string cipherText, string passPhrase)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            // Rejects input too short to hold salt and IV; a wrong passphrase instead fails on
            // padding or yields wrong text.
            if (data.Length < SALT_SIZE + IV_SIZE)
                throw new CryptographicException("The encrypted text is too short.");

            byte[] salt = new byte[SALT_SIZE];
            byte[] iv = new byte[IV_SIZE];
            Buffer.BlockCopy(data, 0, salt, 0, SALT_SIZE);
            Buffer.BlockCopy(data, SALT_SIZE, iv, 0, IV_SIZE);

            using (var aes = CreateAes(passPhrase, salt, iv))
            using (var decryptor = aes.CreateDecryptor())
            {
                int offset = SALT_SIZE + IV_SIZE;
                byte[] plain = decryptor.TransformFinalBlock(data, offset, data.Length - offset);
                return Encoding.UTF8.GetString(plain);
            }
        }

        private static Aes CreateAes(string passPhrase, byte[] salt, byte[] iv)
        {
            var aes = Aes.Create();
            // Both directions derive the key with these constants; changing the sizes or
            // iterations makes existing ciphertext undecryptable.
            using (var kdf = new Rfc2898DeriveBytes(passPhrase, salt, ITERATIONS))
            {
                aes.Key = kdf.GetBytes(KEY_SIZE);
            }
            aes.IV = iv;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            return aes;
        }
    }
}
