using System;
using System.Security.Cryptography;
using System.Text;

namespace ZalmeliaClientServer
{
	/// <summary>
	/// Only the hash of a password is sent to the web service or saved (SHA-256 of its UTF-16 text).
	/// </summary>
	public class PasswordHashBase
	{
		public static bool GenerateHash(string password, out byte[] passwordHash)
		{
			passwordHash = null;
			if (password == null)
				return false;
			using (SHA256 sha = SHA256.Create())
			{
				passwordHash = sha.ComputeHash(Encoding.Unicode.GetBytes(password));
			}
			return true;
		}
	}
}
