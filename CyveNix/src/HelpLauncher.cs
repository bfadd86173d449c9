/*
 * Opens help topics and other web addresses in a browser, logging failed launches and reporting
 * them as false. ShowTopic builds a URL from a settings base, the topic's integer value and the
 * version, then hands it to ShowUrl. ShowUrl looks up the default browser through SetBrowserPath,
 * which reads the registry, and caches the result in a static field. When no browser path is
 * found, the shell opens the URL instead. A failed launch clears the cache, so the next call looks
 * the browser up again.
 */
using System;
using System.Windows.Forms;
using ElvaTor;
using Microsoft.Win32;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace CyveNix
{
	[NCoverIgnore]
	public static class HelpLauncher
	{
		/// <summary>
		/// Null means not yet resolved or not found, so the registry lookup repeats on every call
		/// while it stays null.
		/// </summary>
		private static string _browserPath;

		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public static bool ShowTopic(HelpTopic topic)
		{
			bool showRes = false;
			try
			{
				int topicInt = (int)topic;
				// The minor version is padded to two digits: topic 7 with version 3 and 5 ends in
				// "7&ver=3.05".
				string url = string.Format(CultureInfo.InvariantCulture, "{0}{1}&ver={2}.{3:00}",
					Properties.Settings.Default.HelpUrlBase,
					topicInt,
					UserSettings.Settings.ZalmeliaMajorVersion,
					UserSettings.Settings.ZalmeliaMinorVersion);

				showRes = ShowUrl(url);
			}
			catch (Exception ex)
			{
				ElvaTor.DiagHelper.LogException(DiagSeverity.Alert, "Failed to launch help topic", ex);
			}
			return showRes;
		}


		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		public static bool ShowUrl(string url)
		{
			bool retVal = false;
			if (url == null)
			{
				throw new ArgumentNullException("url");
			}
			// These argument exceptions are raised outside the try block and reach the caller;
			// ShowTopic's own catch turns them into false.
			if (Uri.IsWellFormedUriString(url, UriKind.Absolute) == false)
			{
				throw new UriFormatException("url is not a well formed URI");
			}

			try
			{
				if (_browserPath == null)
				{
					SetBrowserPath();
				}

				// Still null here means the registry gave no usable command.
				if (_browserPath == null)
				{
					// Next try simply opening this with the proper shell mechanism (Start->Run)
					// Note that Start.exe invokes shell mechanism, so this is second in the chain.
					Process.Start(url);
				}
				else
				{
					Process.Start(_browserPath, url);
				}
				retVal = true;
			}
			catch (Exception ex)
			{
				DiagHelper.LogException(DiagSeverity.Alert, "Failed to launch URL", ex);
				_browserPath = null; // Force reset incase broken
				retVal = false;
			}
			return retVal;
		}

		private static void SetBrowserPath()
		{
			RegistryKey hkcu = null;
			RegistryKey hklm = null;
			RegistryKey cmdKey = null;

			try
			{
				string webBrowserId = null;
				hkcu = Registry.CurrentUser.OpenSubKey(@"Software\Clients\StartMenuInternet");

				if (hkcu != null)
				{
					webBrowserId = hkcu.GetValue(string.Empty) as string;
				}

				// The per-user choice wins; the machine key is read only when the user key has no
				// default value.
				if (webBrowserId == null)
				{
					hklm = Registry.LocalMachine.OpenSubKey(@"Software\Clients\StartMenuInternet");
					if (hklm != null)
					{
						webBrowserId = hklm.GetValue(string.Empty) as string;
					}
				}

				if (webBrowserId != null)
				{
					// The command is always read from the machine hive, even when the id came from
					// the user key.
					cmdKey = Registry.LocalMachine.OpenSubKey(
						string.Format(CultureInfo.InvariantCulture, @"Software\Clients\StartMenuInternet\{0}\shell\open\command", webBrowserId));
					if (cmdKey != null)
					{
						string shellCmd = cmdKey.GetValue(string.Empty) as string;
						if (shellCmd != null)
						{
							// A quoted path is taken up to its closing quote, so any arguments
							// after it are left out.
							if (shellCmd.StartsWith("\"", StringComparison.Ordinal) && shellCmd.IndexOf('"', 1) > 1)
							{
								_browserPath = shellCmd.Substring(1, shellCmd.IndexOf('"', 1) - 1);
							}
							else
							{
								// An unquoted command is kept whole, arguments included; a lone
								// leading quote with no closing one is stripped.
								_browserPath = shellCmd.Trim('"');
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				DiagHelper.LogException(DiagSeverity.EventError, "Failed to set default web browser path", ex);
			}
			finally
			{
				// Each opened key is closed whether the lookup succeeded or threw.
				if (hkcu != null)
				{
					hkcu.Close();
				}

				if (hklm != null)
				{
					hklm.Close();
				}
				
				if (cmdKey != null)
				{
					cmdKey.Close();
				}
			}
		}
	}
}
