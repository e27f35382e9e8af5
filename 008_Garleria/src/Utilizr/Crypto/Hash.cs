using System.IO;
using System.Text;

namespace Utilizr.Crypto
{
    /// <summary>
    /// MD5 digests as lower-case hex text, so two digests compare with ==.
    /// </summary>
    public static class Hash
    {
        public static string MD5(byte[] data)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                return ToHex(md5.ComputeHash(data));
            }
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the text.
        /// </summary>
        public static string MD5(string text)
        {
            return MD5(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// Hashes the stream from its current position to its end.
        /// </summary>
        public static string MD5(Stream stream)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                return ToHex(md5.ComputeHash(stream));
            }
        }

        private static string ToHex(byte[] digest)
        {
            var sb = new StringBuilder(digest.Length * 2);
            foreach (var b in digest)
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }
}
