using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace PasswordManager
{
    // The vault file: entries as JSON, AES-256-CBC encrypted, then HMAC-SHA256 over salt, IV and
    // cipher text. Both keys come from the master password through PBKDF2.
    public class Vault
    {
        /// <summary>
        /// Part of the file format: changing it makes existing vaults fail to open.
        /// </summary>
        private const int ITERATIONS = 100000;

        private readonly string _path;
        private readonly byte[] _salt;
        private readonly byte[] _encKey;
        private readonly byte[] _macKey;

        public List<VaultEntry> Entries { get; } = new List<VaultEntry>();

        private Vault(string path, byte[] salt, string masterPassword)
        {
            _path = path;
            _salt = salt;
            using (var kdf = new Rfc2898DeriveBytes(masterPassword, salt, ITERATIONS, HashAlgorithmName.SHA256))
            {
                // Two 32-byte keys from one PBKDF2 stream, bytes 0–31 for encryption and 32–63 for
                // the MAC; swapping these calls breaks existing files.
                _encKey = kdf.GetBytes(32);
                _macKey = kdf.GetBytes(32);
            }
        }

        public static Vault Create(string path, string masterPassword)
        {
            // 16 random bytes per vault, reused by every later save, so the keys never change for
            // that file.
            var salt = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(salt);
            var vault = new Vault(path, salt, masterPassword);
            vault.Save();
            return vault;
        }

        // Null when the password does not open the file.
        public static Vault Open(string path, string masterPassword)
        {
            // A missing or unreadable file throws here; only a MAC mismatch returns null.
            var file = JsonConvert.DeserializeObject<VaultFile>(File.ReadAllText(path));
            var vault = new Vault(path, file.Salt, masterPassword);
            // The MAC is checked before decrypting, so a wrong password returns null instead of
            // failing on padding.
            if (!vault.Mac(file.Iv, file.Data).SequenceEqual(file.Mac))
                return null;

            using (var aes = Aes.Create())
            using (var decryptor = aes.CreateDecryptor(vault._encKey, file.Iv))
            {
                var json = decryptor.TransformFinalBlock(file.Data, 0, file.Data.Length);
                vault.Entries.AddRange(JsonConvert.DeserializeObject<List<VaultEntry>>(Encoding.UTF8.GetString(json)));
            }
            return vault;
        }

        public void Save()
        {
            var file = new VaultFile { Salt = _salt };
            using (var aes = Aes.Create())
            {
                // A fresh IV on every save, while the salt and keys stay.
                aes.GenerateIV();
                file.Iv = aes.IV;
                var json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(Entries));
                using (var encryptor = aes.CreateEncryptor(_encKey, file.Iv))
                    file.Data = encryptor.TransformFinalBlock(json, 0, json.Length);
            }
            // The MAC covers salt, IV and cipher text, so changing any of them makes Open return
            // null.
            file.Mac = Mac(file.Iv, file.Data);

            // Written to a temp file first, so a failed write leaves the previous vault file
            // untouched.
            var temp = _path + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(file));
            if (File.Exists(_path))
                File.Delete(_path);
            File.Move(temp, _path);
        }

        private byte[] Mac(byte[] iv, byte[] data)
        {
            using (var hmac = new HMACSHA256(_macKey))
                return hmac.ComputeHash(_salt.Concat(iv).Concat(data).ToArray());
        }

        private class VaultFile
        {
            public byte[] Salt { get; set; }
            public byte[] Iv { get; set; }
            public byte[] Data { get; set; }
            public byte[] Mac { get; set; }
        }
    }
}
