using System.IO;
using System.Text;

namespace Utilizr.Crypto
{
    public static class Hash
    {
        public static string MD5(byte[] data)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                return ToHex(md5.ComputeHash(data));
            }
        }

        public static string MD5(string text)
        {
            // Null hashes as empty text; text is UTF-8 encoded first.
            return MD5(Encoding.UTF8.GetBytes(text ?? string.Empty));
        }

        public static string MD5(Stream stream)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                // Hashes from the stream's current position to its end.
                return ToHex(md5.ComputeHash(stream));
            }
        }

        /// <summary>
        /// Lowercase hex, two characters per byte, so an MD5 digest gives 32 characters.
        /// </summary>
        private static string ToHex(byte[] digest)
        {
            var sb = new StringBuilder(digest.Length * 2);
            foreach (var b in digest)
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }
}
