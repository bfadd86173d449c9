using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ElvaTor
{
    /// <summary>
    /// Hashing, checksums and symmetric encryption shared by the index, the LCF groups and the tasks.
    /// </summary>
    public static class SecurityUtils
    {
        public delegate bool AbortDelegate();

        /// <summary>
        /// Keyed SHA1 (HMAC) of the string, stretched or cut to len bytes.
        /// </summary>
        public static byte[] SHA1HashFromString(string data, byte[] key, int len)
        {
            byte[] input = Encoding.Unicode.GetBytes(data ?? String.Empty);
            byte[] result = new byte[len];
            using (HMACSHA1 hmac = new HMACSHA1(key ?? new byte[0]))
            {
                byte[] block = new byte[0];
                for (int done = 0; done < len; done += block.Length)
                {
                    byte[] next = new byte[block.Length + input.Length];
                    Buffer.BlockCopy(block, 0, next, 0, block.Length);
                    Buffer.BlockCopy(input, 0, next, block.Length, input.Length);
                    block = hmac.ComputeHash(next);
                    Buffer.BlockCopy(block, 0, result, done, Math.Min(block.Length, len - done));
                }
            }
            return result;
        }

        public static string ByteArrayToHexString(byte[] data)
        {
            StringBuilder hex = new StringBuilder(data.Length * 2);
            foreach (byte b in data)
                hex.Append(b.ToString("X2", CultureInfo.InvariantCulture));
            return hex.ToString();
        }

        public static byte[] HexStringToByteArray(string hex)
        {
            hex = hex.Trim();
            if (hex.Length % 2 != 0)
                throw new FormatException("Hex string of odd length");
            byte[] data = new byte[hex.Length / 2];
            for (int i = 0; i < data.Length; i++)
                data[i] = Byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return data;
        }

        /// <summary>
        /// MD5 of the next length bytes of the stream, from its current position. False when aborted or short.
        /// </summary>
        public static bool CalcChecksumFast(Stream stream, out byte[] hash, long length, AbortDelegate abort)
        {
            hash = null;
            byte[] buffer = new byte[1024 * 1024];
            using (MD5 md5 = MD5.Create())
            {
                long left = length;
                while (left > 0)
                {
                    if (abort != null && abort())
                        return false;
                    int read = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, left));
                    if (read <= 0)
                        return false;
                    md5.TransformBlock(buffer, 0, read, null, 0);
                    left -= read;
                }
                md5.TransformFinalBlock(buffer, 0, 0);
                hash = md5.Hash;
            }
            return true;
        }

        public static bool CalcChecksumFast(string filename, out byte[] hash, long length, AbortDelegate abort)
        {
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return CalcChecksumFast(fs, out hash, length, abort);
        }

        public static bool CalcChecksum(Stream stream, out byte[] hash, long length)
        {
            return CalcChecksumFast(stream, out hash, length, null);
        }

        /// <summary>
        /// Folds the bytes into size bytes by XOR.
        /// </summary>
        public static byte[] SquashBytes(byte[] data, int size)
        {
            byte[] result = new byte[size];
            for (int i = 0; i < data.Length; i++)
                result[i % size] ^= data[i];
            return result;
        }

        public static byte[] EncryptBytes(byte[] data, ZalmeliaSecrets secrets)
        {
            using (Rijndael aes = Rijndael.Create())
            using (ICryptoTransform t = aes.CreateEncryptor(secrets.Key, secrets.InitialVector))
                return t.TransformFinalBlock(data, 0, data.Length);
        }

        public static byte[] DecryptBytes(byte[] data, ZalmeliaSecrets secrets)
        {
            using (Rijndael aes = Rijndael.Create())
            using (ICryptoTransform t = aes.CreateDecryptor(secrets.Key, secrets.InitialVector))
                return t.TransformFinalBlock(data, 0, data.Length);
        }
    }
}
