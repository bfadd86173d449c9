/*
 * Runs the command-line mode of the program and returns its process exit code. ZalmeliaCLMain logs
 * startup and prints a banner. It then turns away guest accounts and second instances before
 * loading user settings. Only a pro setting lets it go on to a one-time index upgrade and then
 * hand the arguments to CommandLineProcessor. The two static fields are shared with the Ctrl+C
 * handler, which can only flag a cancel once the processor exists. Defining CODE_ANALYSIS keeps
 * the SuppressMessage attributes, which are conditional on that symbol, in the build.
 */
#define CODE_ANALYSIS
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using CyveNix;
using ElvaTor;
using Microsoft.Win32;
using RalbeVel.Properties;

namespace RalbeVel
{
	public static class ZalmeliaCLStartup
	{
		#region Private member variables

		private static UserSettings _settings;
		private static CommandLineProcessor _commandLine;

		#endregion

		#region ZalmeliaCLMain method

		/// <summary>
		/// The command line main entry point for the application.
		/// </summary>
		[SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Execution |
			SecurityPermissionFlag.ControlAppDomain)]
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public static int ZalmeliaCLMain(string[] args)
		{
			// Stays 1 on every path that never reaches Run (guest account, second instance,
			// non-pro setting), so those runs report failure.
			int exitCodeCL = 1;
			Thread.CurrentThread.Name = Settings.Default.MainThreadNameCL;
			DiagHelper.LogThreadStart(Thread.CurrentThread);
			DiagHelper.LogAppStartup();

			FileVersionInfo fileVersionInfo =
				FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
			Console.WriteLine();
			Console.WriteLine(String.Format(CultureInfo.CurrentCulture, Resources.CLBanner,
				fileVersionInfo.FileMajorPart, fileVersionInfo.FileMinorPart, fileVersionInfo.LegalCopyright));
			Console.WriteLine();
			Console.Title = Resources.CLBaseTitle;

			// Paired with the removal near the end, so the logging handler is attached only for
			// the span of this method.
			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
			Win32Helper.DisableSystemDriveNotReadyErrors();

			WindowsIdentity currentIdentity = WindowsIdentity.GetCurrent();
			if (currentIdentity.IsGuest)
			{
				Console.WriteLine(Resources.MBGuestAccountMessage);
			}
			else
			{
				    // The mutex is named after the assembly, so another running copy of the same
				    // assembly makes FirstInstance false.
				    SingleInstanceMutex singleInstability;
					singleInstability =
						new SingleInstanceMutex(Assembly.GetExecutingAssembly().GetName().Name);
				try
				{
					if (singleInstability.FirstInstance)
					{
						_settings = UserSettings.GetSettings();

						if (UserSettings.Settings.IsPro)
						{
							// Attached only after settings load and detached after Run and
							// cleanup, so Ctrl+C outside that span is handled by the console's
							// default behaviour.
							Console.CancelKeyPress += Console_CancelKeyPress;

							if (_settings.HasBackupIndexManager && _settings.BackupIndexManager.DoLocationStartup())
								_settings.Save(PersistItems.BackupIndexManager);

							// Backup Index upgrade for version 2.0: ensure all indexes
							// have been upgraded to support new file entry properties
							if (!_settings.Upgrade200Index)
							{
								if (_settings.HasBackupIndexManager)
								{
									List<BackupIndexLocation> locations =
										_settings.BackupIndexManager.GetAllLocations();

									if (locations.Count > 0)
									{
										Console.WriteLine(Resources.CLIndexUpgrade);

										try
										{
											_settings.BackupIndexManager.UpgradeIndexesFor200();
										}
										catch {}
									}
								}

								// The flag is set and saved even when there are no locations or
								// the upgrade throws, so a failing upgrade does not stop the
								// command from running.
								_settings.Upgrade200Index = true;
								_settings.Save(PersistItems.UserSettings);
							}

							// Parse command line and run
							_commandLine = new CommandLineProcessor(args);
							exitCodeCL = _commandLine.Run();

							try
							{
								// Unload errors are swallowed, and the finally drops the cached
								// settings whether or not unloading fails.
								if (_settings != null && _settings.HasBackupIndexManager)
									_settings.BackupIndexManager.UnloadAll();
							}
							catch { }
							finally
							{
								_settings = null;
								UserSettings.FreeSettings();
							}

							Console.CancelKeyPress -= Console_CancelKeyPress;
						}
						else
						{
							Console.WriteLine(Resources.CLNeedPro);
						}
					}
					else
					{
						// Another instance is running
						Console.WriteLine(Resources.CLZalmeliaRunning);
					}
				}
				finally
				{
					// Disposed on every path, including when loading settings, the upgrade or Run
					// throws.
					if (singleInstability != null) singleInstability.Dispose();
				}
			}

			Console.WriteLine();

			AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
			DiagHelper.LogThreadEnd(Thread.CurrentThread);
			DiagHelper.LogAppExit(exitCodeCL);

			return exitCodeCL;
		}

		private static void Console_CancelKeyPress(object sender, ConsoleCancelEventArgs e)
		{
			// Only the first Ctrl+C after the processor exists prints the message and sets the
			// flag; later presses, or presses before it is created, skip straight to cancelling
			// the event.
			if (_commandLine != null && !_commandLine.CancelRequested)
			{
				Console.WriteLine(Resources.CLCancelling);
				_commandLine.CancelRequested = true;
			}

			// Setting Cancel stops the process from terminating, leaving the running command to
			// notice CancelRequested and stop by itself.
			e.Cancel = true;
		}

		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
		private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			// If we can get an exception object, use it to log immediately with an
			// anonymous exception, otherwise just log what we know
			Exception exception = e.ExceptionObject as Exception;
			// ExceptionObject is typed object and need not be an Exception, hence the message-only
			// fallback.
			if (exception != null)
			{
				DiagHelper.LogException(DiagSeverity.Error,
					"CurrentDomain_UnhandledException", exception);
			}
			else
			{
				DiagHelper.LogMessage(DiagSeverity.Error,
					"CurrentDomain_UnhandledException (no Exception)");
			}

			// Printed in both cases so the console user sees the failure as well as the log.
			Console.WriteLine(String.Format(CultureInfo.CurrentCulture,
				Resources.CLUnhandledException, e.ExceptionObject));
		}

		#endregion
	}
}
