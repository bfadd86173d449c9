/*
 * Builds a byte signature from a user's credentials and a version number. The UTF-16 text of
 * question, answer and email is MD5-hashed. The 16-byte hash is joined with the supplied password
 * hash and encrypted by FixedKeysBase. The UTF-16 version code is then placed in front of the
 * ciphertext. Each intermediate buffer is passed to FixedKeysBase.MaskKey once it has been used.
 * PasswordHash adds only a public parameterless constructor to PasswordHashBase.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using ZalmeliaClientServer;
using CyveNix;

namespace GalriLio 
{
	[NCoverIgnore]
	public static class Signature
	{
		public static bool GenerateSignature(string userEmailAddress,
													byte[] passwordHash,
													string passwordQ,
													string passwordA,
													ushort majorVersion, 
													ushort minorVersion,
													out byte[] securitySignature)
		{
			MD5 hasher = new MD5CryptoServiceProvider();
			// The strings are joined in the order question, answer, email, so the same values in
			// another order give a different hash.
			byte[] plain = Encoding.Unicode.GetBytes(passwordQ + passwordA + userEmailAddress);
			byte[] plainHash = hasher.ComputeHash(plain);
			FixedKeysBase.MaskKey(ref plain);

			byte[] plainText = new byte[plainHash.GetLength(0) + passwordHash.GetLength(0)];
			Array.ConstrainedCopy(plainHash, 0, plainText, 0, plainHash.GetLength(0));
			// Both copies into plainText are made before MaskKey is applied to plainHash, so
			// plainText holds the hash as computed.
			Array.ConstrainedCopy(passwordHash, 0, plainText, plainHash.GetLength(0), passwordHash.GetLength(0));
			FixedKeysBase.MaskKey(ref plainHash);

			byte[] cipherText;
			// On failure plainText is still masked, the out value is set to null and false is
			// returned.
			if (!FixedKeysBase.EncryptWithFixedZalmeliaKey(plainText, out cipherText))
			{
				FixedKeysBase.MaskKey(ref plainText);
				securitySignature = null;
				return false;
			}
			FixedKeysBase.MaskKey(ref plainText);

			// Prepend the required version code
			string requiredVersionText = String.Format("{0:0000}{1:0000}", majorVersion, minorVersion);
			byte[] cRequiredVersionText = Encoding.Unicode.GetBytes(requiredVersionText);

			// Each version part is zero-padded to four digits, so 1 and 21 give "00010021", which
			// is 16 bytes in UTF-16. The ciphertext therefore starts at offset 16 whenever both
			// parts are at most 9999.
			securitySignature = new byte[cipherText.GetLength(0) + cRequiredVersionText.GetLength(0)];
			Array.ConstrainedCopy(cRequiredVersionText, 0, securitySignature, 0, cRequiredVersionText.GetLength(0));
			Array.ConstrainedCopy(cipherText, 0, securitySignature, cRequiredVersionText.GetLength(0), cipherText.GetLength(0));
			FixedKeysBase.MaskKey(ref cRequiredVersionText);

			return true;
		}
	}

	[NCoverIgnore]
	public class PasswordHash: PasswordHashBase
	{
		public PasswordHash(){}
	}

}
