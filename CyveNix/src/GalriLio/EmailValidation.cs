using System;
using System.Text.RegularExpressions;

namespace GalriLio
{
	public static class EmailValidation
	{
		private static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.CultureInvariant);

		public static bool IsEmailValid(string email)
		{
			return email != null && email.Length <= 254 && EmailPattern.IsMatch(email.Trim());
		}
	}
}
