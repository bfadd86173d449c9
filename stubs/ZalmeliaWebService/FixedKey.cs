// Stands in for GalriLio.FixedKey (and the fixed-key helpers of ZalmeliaClientServer.FixedKeysBase): the "fixed
// Zalmelia key" step that the web service and its client share, missing on both sides. This file is the one
// definition of that protocol encoding: the stand-in web service compiles it, and the client part (004) is meant to
// compile the same file by a link.
//
// Encoding (plain and documented, nothing hidden):
//   key        = SHA-256 of the UTF-8 text "Zalmelia fixed key" (32 bytes, AES-256)
//   cipherText = IV (16 random bytes) followed by AES-CBC(key, IV, plainText) with PKCS7 padding
// Decrypting splits the IV off again and removes the padding, so the caller gets back the exact plain bytes.
using System;
using System.Security.Cryptography;
using System.Text;

namespace GalriLio
{
	public class FixedKey
	{
		const int IvBytes = 16;

		static byte[] Key()
		{
			using (SHA256 sha = SHA256.Create())
			{
				return sha.ComputeHash(Encoding.UTF8.GetBytes("Zalmelia fixed key"));
			}
		}

		public static bool EncryptWithFixedZalmeliaKey(byte[] plainText, out byte[] cipherText)
		{
			cipherText = null;
			if (plainText == null)
				return false;
			try
			{
				using (Aes aes = Aes.Create())
				{
					aes.Key = Key();
					aes.GenerateIV();
					aes.Mode = CipherMode.CBC;
					aes.Padding = PaddingMode.PKCS7;
					using (ICryptoTransform enc = aes.CreateEncryptor())
					{
						byte[] body = enc.TransformFinalBlock(plainText, 0, plainText.Length);
						cipherText = new byte[IvBytes + body.Length];
						Array.Copy(aes.IV, 0, cipherText, 0, IvBytes);
						Array.Copy(body, 0, cipherText, IvBytes, body.Length);
					}
				}
				return true;
			}
			catch (CryptographicException)
			{
				return false;
			}
		}

		public static bool EncryptWithFixedZalmeliaKey(ref byte[] data)
		{
			byte[] cipherText;
			if (!EncryptWithFixedZalmeliaKey(data, out cipherText))
				return false;
			data = cipherText;
			return true;
		}

		public static bool DecryptWithFixedZalmeliaKey(byte[] cipherText, out byte[] plainText)
		{
			plainText = null;
			if (cipherText == null || cipherText.Length < 2 * IvBytes || (cipherText.Length % IvBytes) != 0)
				return false;
			try
			{
				using (Aes aes = Aes.Create())
				{
					byte[] iv = new byte[IvBytes];
					Array.Copy(cipherText, 0, iv, 0, IvBytes);
					aes.Key = Key();
					aes.IV = iv;
					aes.Mode = CipherMode.CBC;
					aes.Padding = PaddingMode.PKCS7;
					using (ICryptoTransform dec = aes.CreateDecryptor())
					{
						plainText = dec.TransformFinalBlock(cipherText, IvBytes, cipherText.Length - IvBytes);
					}
				}
				return true;
			}
			catch (CryptographicException)
			{
				return false;
			}
		}

		public static bool DecryptWithFixedZalmeliaKey(ref byte[] data)
		{
			byte[] plainText;
			if (!DecryptWithFixedZalmeliaKey(data, out plainText))
				return false;
			data = plainText;
			return true;
		}

		// Wipes a buffer that held key material once it is no longer needed.
		public static void MaskKey(ref byte[] key)
		{
			if (key != null)
				Array.Clear(key, 0, key.Length);
		}
	}
}
