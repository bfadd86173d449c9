using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;

using SKYPE4COMLib;
using ElvaTor;
using Microsoft.Win32;

namespace CyveNix
{
    /// <summary>
    /// This class is a miscellaneous collections of useful static
    /// functions.
    /// </summary>
    public static class MiscHelper
    {
        #region Private Fields

        private const long OneGB = (1024 * 1024 * 1024);

        #endregion

        #region Public Static methods

        /// <summary>
        /// Method that returns the local time based on the UTC
        /// file time that is passed to the method. This method is
        /// meant to be called with the file time that is returned
        /// from a call to GetFileTime (using long IntPtr.ToInt64())
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters"),
         SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes"),
         SuppressMessage("Microsoft.Naming", "CA1705:LongAcronymsShouldBePascalCased",
            MessageId = "0#")
        ]
        public static DateTime GetAdjustedLocalTime(long fileTimeUTCTicks)
        {
            DateTime result = DateTime.MinValue;

            try
            {
                if (fileTimeUTCTicks > 0)
                {
                    DateTime fileTimeUTC = new DateTime(fileTimeUTCTicks);
                    // The offset is taken for the current moment, not for the file time, so times
                    // on the other side of a daylight saving change come out one hour off. The
                    // input is treated as DateTime ticks, and zero or negative input returns
                    // DateTime.MinValue.
                    result = fileTimeUTC.Add(TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now));
                }
            }
            catch (Exception ex)
            {
                DiagHelper.LogException(DiagSeverity.Warning, "Failure in GetAdjustedLocalTime", ex);
                result = DateTime.MinValue;
            }

            return result;
        }

        public static string LocalizedSkypeOnlineStatus(TOnlineStatus status)
        {
            switch (status)
            {
                case TOnlineStatus.olsOffline:
                {
                    return Properties.Resources.SkypeOnlineStatus_Offline;
                }
                case TOnlineStatus.olsAway:
                {
                    return Properties.Resources.SkypeOnlineStatus_Away;
                }
                case TOnlineStatus.olsOnline:
                {
                    return Properties.Resources.SkypeOnlineStatus_Online;
                }
                case TOnlineStatus.olsNotAvailable:
                {
                    return Properties.Resources.SkypeOnlineStauts_NotAvailable;
                }
                case TOnlineStatus.olsDoNotDisturb:
                {
                    return Properties.Resources.SkypeOnlineStatus_DoNotDisturb;
                }
                case TOnlineStatus.olsSkypeOut:
                {
                    return Properties.Resources.SkypeOnlineStatus_SkypeOut;
                }
                case TOnlineStatus.olsSkypeMe:
                {
                    return Properties.Resources.SkypeOnlineStatus_SkypeMe;
                }
                default:
                {
                    break;
                }
            }

            return Properties.Resources.SkypeOnlineStatus_Unknown;
        }

        public static bool IsSetupRunning()
        {
            return CheckIfMutexExists(Properties.Settings.Default.ZalmeliaSetupMutex);
        }

        public static bool IsErrorDialogActive()
        {
            return CheckIfMutexExists(Properties.Settings.Default.ZalmeliaErrorMutex);
        }

        public static string ErrorDialogMutexName
        {
            get { return Properties.Settings.Default.ZalmeliaErrorMutex; }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static bool CheckIfMutexExists(string mutexName)
        {
            bool mutexCreated = true;
            Mutex mutex = null;

            try
            {
                // Opening a named mutex that another process already holds sets mutexCreated to
                // false, which is how an existing instance is detected. The handle is closed at
                // once, so this call never keeps the mutex alive itself.
                mutex = new Mutex(false, mutexName, out mutexCreated);
            }
            catch
            {
                // If creating or opening the mutex fails, for example through access denied, the
                // method reports that the mutex does not exist.
                mutexCreated = true;
            }
            finally
            {
                if (mutex != null)
                {
                    mutex.Close();
                    mutex = null;
                }
            }

            return !mutexCreated;
        }

        public static bool ExceptionContainsZalmeliaCommsType(Exception ex)
        {
            bool result = false;

            // The whole InnerException chain is walked, so a Comms-category ZalmeliaException
            // wrapped at any depth is found.
            while (ex != null)
            {
                ElvaTor.ZalmeliaException cce = ex as ElvaTor.ZalmeliaException;
                if (cce != null && cce.Category == ElvaTor.ZalmeliaException.Type.Comms)
                {
                    result = true;
                    break;
                }

                ex = ex.InnerException;
            }

            return result;
        }

        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters",
            MessageId = "1#")]
        public static int GetMajorMinorFromString(string version, out int minor)
        {
            VersionFromString v = MiscHelper.GetVersionFromString(version);

            minor = v.Minor;
            return v.Major;
        }

        /// <summary>
        /// Gets the major, minor and build parts of a dotted version string.
        /// </summary>
        /// <param name="version">The version string to decompose.</param>
        /// <returns>The parts that make up the version, or zeros if they
        /// cannot be found.
        /// </returns>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters"),
         SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static VersionFromString GetVersionFromString(string version)
        {
            VersionFromString result = new VersionFromString();

            try
            {
                if (version != null)
                {
                    // Empty parts are removed, so "1..2" parses as 1.2 rather than failing. Any
                    // non-numeric part resets all four fields to zero, not only the bad one.
                    string[] versionParts = version.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

                    if (versionParts.Length > 0)
                    {
                        result.Major = Convert.ToInt32(versionParts[0], CultureInfo.InvariantCulture);
                    }

                    if (versionParts.Length > 1)
                    {
                        result.Minor = Convert.ToInt32(versionParts[1], CultureInfo.InvariantCulture);
                    }

                    if (versionParts.Length > 2)
                    {
                        result.Build = Convert.ToInt32(versionParts[2], CultureInfo.InvariantCulture);
                    }

                    if (versionParts.Length > 3)
                    {
                        result.Private = Convert.ToInt32(versionParts[3], CultureInfo.InvariantCulture);
                    }
                }
            }
            catch (Exception ex)
            {
                DiagHelper.LogException(DiagSeverity.Warning, "GetVersionFromString failed", ex);
                result.Major = 0;
                result.Minor = 0;
                result.Build = 0;
                result.Private = 0;
            }

            return result;
        }

        /// <summary>
        /// Recursively populates a list with all subfolders under the passed root
        /// directory.
        /// </summary>
        private static bool GetSubfolders(DirectoryInfo dir, ref List<DirectoryInfo> dirs, ref BackgroundWorker worker,
                                     bool checkSkipDirs)
        {
            bool result = true;
            // GetDirectories on the top folder is outside the try block, so an access failure
            // there reaches the caller.
            DirectoryInfo[] subdirs = dir.GetDirectories();

            foreach (DirectoryInfo subdir in subdirs)
            {
                if (checkSkipDirs == false || SkipDirectory(subdir) == false)
                {
                    try
                    {
                        // Reparse points and offline folders are neither listed nor descended
                        // into. Following junctions could visit the same tree many times or loop,
                        // and offline folders would force a recall.
                        if ((subdir.Attributes & FileAttributes.ReparsePoint) != FileAttributes.ReparsePoint
                            &&
                            (subdir.Attributes & FileAttributes.Offline) != FileAttributes.Offline
                           )
                        {
                            dirs.Add(subdir);
                            // A false return means cancellation. It stops the loop here and
                            // propagates false up every level of the recursion.
                            result = GetSubfolders(subdir, ref dirs, ref worker, checkSkipDirs);
                            if (result == false) { break; }
                        }
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // this doesn't seem to be caught by SearchOption.TopDirectoryOnly
                    }
                    catch (DirectoryNotFoundException)
                    {
                        // the folder went away during the search (e.g. a process's folder under /proc)
                    }

                    // Cancellation is checked after every subfolder, including skipped and
                    // inaccessible ones, so a long scan stops promptly.
                    if (worker != null && worker.CancellationPending)
                    {
                        return false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns true if Cuckuserver can skip this directory during its
        /// file search.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static bool SkipDirectory(DirectoryInfo dir)
        {
            try
            {
                // Skip windows folder (a machine without one gives an empty path, which skips nothing)
                string windowsFolder = Win32Helper.GetSpecialFolderPath(CSIDL.CSIDL_WINDOWS);
                if (windowsFolder.Length > 0 && dir.FullName.IndexOf(windowsFolder, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    return true;
                }

                // Skip program files
                string programFilesFolder = Win32Helper.GetSpecialFolderPath(CSIDL.CSIDL_PROGRAM_FILES);
                if (programFilesFolder.Length > 0 && dir.FullName.IndexOf(programFilesFolder, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    return true;
                }

                // Skip NT6 recycle bins
                if (dir.FullName.IndexOf(@"$Recycle.Bin", StringComparison.InvariantCultureIgnoreCase) == 3)
                {
                    return true;
                }

                // Skip NT5 recycle bins
                if (dir.FullName.IndexOf(@"RECYCLER", StringComparison.InvariantCultureIgnoreCase) == 3)
                {
                    return true;
                }

                // Skip some odd-looking recycle bins found on 2k professional.
                if (dir.FullName.IndexOf(@"recycled", StringComparison.InvariantCultureIgnoreCase) == 3)
                {
                    return true;
                }
            }
            catch
            {
                // Swallow any exception, this being an optimisation it
                // doesn't matter too much if it doesn't work.
            }

            return false;
        }

        /// <summary>
        /// Recursively enumerates all sub-directories looking for locator files.
        ///
        /// When quick search is true, only the <root>\Backup.idx folder on each drive
        /// is searched.
        /// </summary>
        public static void FindLocatorFiles(bool quickSearch, BackgroundWorker worker, ref Dictionary<BackupIndexKey, BackupIndexLocator> locatorDictionary)
        {
            // The dictionary is merged into rather than replaced, so locators already present take
            // part in the duplicate resolution below.
            if (locatorDictionary == null)
            {
                throw new ArgumentNullException("locatorDictionary");
            }

            try
            {
                string searchPattern = String.Format(CultureInfo.InvariantCulture, "*{0}", BackupIndexManager.BackupIndexLocatorExtension);
                List<ZalmeliaDriveInfo> drives = Win32Helper.GetDrives(GetDrivesOfType.All);
                foreach (ZalmeliaDriveInfo drive in drives)
                {
                    if (worker != null && worker.CancellationPending)
                    {
                        break;
                    }

                    bool findSuccess = true;

                    DirectoryInfo searchDir = null;
                    switch (drive.ZalmeliaDriveType)
                    {
                        // Floppy, CD and unknown drives are never searched. Other drive types are
                        // searched only when DriveInfo reports them ready.
                        case ZalmeliaDriveType.Unknown:
                        case ZalmeliaDriveType.Floppy:
                        case ZalmeliaDriveType.CDRom:
                        case ZalmeliaDriveType.NoRootDirectory:
                        {
                            findSuccess = false;
                            break;
                        }
                        default:
                        {
                            // Don't seach the drive for location files if it isn't ready, e.g.
                            // doesn't have removable media inserted.
                            if (drive.DriveInfo.IsReady)
                            {
                                findSuccess = true;
                            }
                            else
                            {
                                findSuccess = false;
                            }
                            break;
                        }
                    }

                    if (findSuccess)
                    {
                        if (quickSearch)
                        {
                            // If we're performing a quick search, we just look for Backup.idx folders
                            string searchPath = Path.Combine(drive.DriveInfo.RootDirectory.FullName, BackupIndexManager.DefaultRootBackupIndexFolder);
                            if (Directory.Exists(searchPath))
                            {
                                searchDir = new DirectoryInfo(searchPath);
                            }
                            else
                            {
                                findSuccess = false;
                            }
                        }
                        else
                        {
                            // Otherwise, we recursively search the entire disk, which takes
                            // much longer and impacts PC performance more but is more
                            // comprehensive at finding locator files.
                            searchDir = drive.DriveInfo.RootDirectory;
                        }
                    }

                    // Ignore reparse points - a reparse point is a directory that 'images'
                    // another path. They commonly appear on c:\documents and settings\<user>
                    // to provide a local backwards-compatible <user>\My Documents path.
                    // We don't want to search these as we'll end up scanning the same folders
                    // many times, causing a huge performance hit.
                    if (findSuccess)
                    {
                        // The attributes are checked on the search root as well, so a drive root
                        // or a Backup.idx folder that is a reparse point or is offline is skipped
                        // entirely.
                        if ((searchDir.Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint ||
                            (searchDir.Attributes & FileAttributes.Offline) == FileAttributes.Offline
                           )
                        {
                            findSuccess = false;
                        }
                    }

                    if (findSuccess)
                    {
                        // Progress is reported only while at most 100 locators are found,
                        // presumably to keep the percentage argument within a sensible range. The
                        // user state is the root of the path, a drive root such as "C:\" or
                        // "/".
                        if (worker != null && locatorDictionary.Count <= 100)
                        {
                            worker.ReportProgress(locatorDictionary.Count, searchDir.Root.FullName);
                        }

                        List<DirectoryInfo> dirs = new List<DirectoryInfo>();
                        dirs.Add(searchDir);
                        // The skip list applies here (checkSkipDirs is true), so Windows, Program
                        // Files and recycle bin folders are never scanned. The cancellation result
                        // is ignored, because the loop below checks CancellationPending itself.
                        GetSubfolders(searchDir, ref dirs, ref worker, true);

                        foreach (DirectoryInfo dir in dirs)
                        {
                            if (worker != null && worker.CancellationPending)
                            {
                                break;
                            }

                            try
                            {
                                // NOTE: TopDirectoryOnly causes an unhandled exception, but
                                // directories with access denied can skip a huge number of
                                // sub-directories.  Thus performance is more important than
                                // the unhandled exception.
                                FileInfo[] locatorFiles = dir.GetFiles(searchPattern);
                                foreach (FileInfo locatorFile in locatorFiles)
                                {
                                    try
                                    {
                                        if ((locatorFile.Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint ||
                                            (locatorFile.Attributes & FileAttributes.Offline) == FileAttributes.Offline)
                                        {
                                            // This shouldn't ever happen for a locator file, but bullet proof and all that...
                                            continue;
                                        }

                                        BackupIndexLocator locator = BackupIndexLocator.FromLocatorFile(locatorFile.FullName);
                                        if (locator != null)
                                        {
                                            // A zero hash is accepted from any user. A non-zero
                                            // hash must match this user's settings, or the locator
                                            // is skipped without being added.
                                            if (locator.ZalmeliaSecretsHash != 0 &&
                                                locator.ZalmeliaSecretsHash != UserSettings.Settings.ZalmeliaSecretsHash)
                                            {
                                                // If there's a serial number and DVD created after us, we don't
                                                // count it, it's for a different serial number.
                                                continue;
                                            }

                                            // Locators are de-duplicated on serial, partner, type
                                            // and instance, so copies of one index found in
                                            // several folders or on several drives collapse to a
                                            // single entry.
                                            BackupIndexKey key = new BackupIndexKey(locator.Serial, locator.BackupPartnerId, locator.Type, locator.InstanceGuid);
                                            if (locatorDictionary.ContainsKey(key))
                                            {
                                                // A locator created by the current user always wins
                                                // over one that was not, whatever their creation
                                                // times.
                                                if (locator.CreatedByCurrentUser && locatorDictionary[key].CreatedByCurrentUser == false)
                                                {
                                                    locatorDictionary[key] = locator;
                                                }

                                                // This check runs after the one above and compares
                                                // against whatever entry is stored now. A newer
                                                // locator replaces the stored one unless it would
                                                // swap a current-user entry for a non-current-user
                                                // one. For example, a stored current-user entry is
                                                // never displaced by a newer entry from another
                                                // user.
                                                if (locator.Created > locatorDictionary[key].Created &&
                                                    (locator.CreatedByCurrentUser || locatorDictionary[key].CreatedByCurrentUser == false))
                                                {
                                                    locatorDictionary[key] = locator;
                                                }
                                            }
                                            else
                                            {
                                                locatorDictionary.Add(key, locator);
                                            }
                                        }

                                        if (worker != null && locatorDictionary.Count <= 100)
                                        {
                                            worker.ReportProgress(locatorDictionary.Count, searchDir.Root.FullName);
                                        }
                                    }
                                    catch (Exception exx)
                                    {
                                        DiagHelper.LogException(DiagSeverity.Warning, String.Format(CultureInfo.InvariantCulture, "FineLocatorFiles failed to process {0}", locatorFile), exx);
                                    }
                                }
                            }
                            catch (UnauthorizedAccessException)
                            {
                                // this doesn't seem to be caught by SearchOption.TopDirectoryOnly
                            }
                            catch (DirectoryNotFoundException)
                            {
                                // the folder went away during the search (e.g. a process's folder under /proc)
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DiagHelper.LogException(DiagSeverity.Warning, "FindLocatorFiles failed", ex);
            }
        }

        /// <summary>
        /// Returns the total size in bytes of all files in the passed directory
        /// including subdirectories. If the passed directory does not exist the
        /// function returns 0.
        /// </summary>
        /// <remarks>
        /// Performs the enumeration in a thread safe manner. It's possible another
        /// thread will change files / folders while enumeration is in progress,
        /// but that doesn't matter, just a worst case the returned size would be
        /// slightly inaccurate. For our purposes that's no real problem.
        /// </remarks>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters"),
         SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static bool GetFolderSize(DirectoryInfo dir, ref long totalSize, uint clusterSize, BackgroundWorker worker)
        {
            bool result = true;

            if (dir == null)
            {
                return false;
            }

            try
            {
                List<DirectoryInfo> dirs = new List<DirectoryInfo>();
                dirs.Add(dir);
                // Skip folders are not applied here (checkSkipDirs is false), so the total
                // includes system folders beneath dir.
                result = GetSubfolders(dir, ref dirs, ref worker, false);
                if (result == false)
                {
                    return false;
                }

                FileInfo[] files;
                foreach (DirectoryInfo info in dirs)
                {
                    // An access-denied folder here throws into the outer catch, and the whole call
                    // returns false with a partial total already added into totalSize.
                    files = info.GetFiles();
                    foreach (FileInfo file in files)
                    {
                        if ((file.Attributes & FileAttributes.ReparsePoint) != FileAttributes.ReparsePoint &&
                            (file.Attributes & FileAttributes.Offline) != FileAttributes.Offline)
                        {
                            // A non-zero cluster size totals allocated disk space rather than
                            // logical length. A zero cluster size sums the raw file lengths.
                            if (clusterSize > 0)
                            {
                                totalSize += Win32Helper.GetAllocatedFileSize(file.Length, clusterSize);
                            }
                            else
                            {
                                totalSize += file.Length;
                            }
                        }

                        if (worker != null && worker.CancellationPending)
                        {
                            return false;
                        }
                    }

                    if (worker != null && worker.CancellationPending)
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                DiagHelper.LogException(DiagSeverity.Warning, "GetFolderSize Failed", ex);
                result = false;
            }

            return result;
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public static string GetkbitsString(long bps)
        {
            // This divides by 1000, not 1024, because bit rates use decimal kilo. For example,
            // 56789 bps shows as "56 kbits" after truncation.
            long v = bps / 1000;
            return String.Format(CultureInfo.CurrentCulture, "{0} {1}", v, Properties.Resources.SizeString_kbits);
        }

        public static string DortaVikName
        {
            get { return Properties.Settings.Default.DortaVik_Name; }
        }

        /// <summary>
        /// Identical in behaviour to System.IO.Path.GetFileName, but does not throw an exception if
        /// the input path is invalid. The .net framework fails to handle paths that contain multiple
        /// backslashes (e.g. serverbookmarks).
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters"),
         SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes"),
        ]
        public static string GetPathName(string path)
        {
            string result = string.Empty;

            if (path == null) { return result; }

            try
            {
                result = Path.GetFileName(path);
                // GetFileName returns empty for paths ending in a separator, such as "C:\", so the
                // whole path is shown instead.
                if (result.Length == 0)
                {
                    // This can happen with root paths that end in a backslash
                    result = path;
                }
            }
            catch (Exception ex)
            {
                result = string.Empty;
                DiagHelper.LogException(DiagSeverity.Warning, String.Format(CultureInfo.InvariantCulture, "GetPathName failed for {0}", path), ex);
            }

            return result;
        }

        /// <summary>
        /// Returns the file type associated with a specified extension.
        /// Returns an empty string if the extension is not found.
        /// Eg for  .cvs returns microsoft excel comma separated values file
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters"),
         SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes"),
        ]
        public static string GetFiletypeForExtension(string extension)
        {
            string result = string.Empty;
            RegistryKey extensionKey = null;
            RegistryKey fileTypeKey = null;

            try
            {
                extensionKey = Registry.ClassesRoot.OpenSubKey(extension);
                if (extensionKey  != null)
                {
                    // The default (unnamed) value of the extension key names the ProgID, whose own
                    // default value holds the readable type name.
                    string key = (string)extensionKey.GetValue("", "");
                    
                    if (key.Length > 0)
                    {
                        fileTypeKey = Registry.ClassesRoot.OpenSubKey(key);
                        if (fileTypeKey != null)
                        {
                            result = (string)fileTypeKey.GetValue("", "");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = string.Empty;
                DiagHelper.LogException(DiagSeverity.Warning, "GetFiletypeForExtension failed", ex);
            }
            finally
            {
                // Both keys are closed in the finally block, so the handles are released even when
                // a read throws.
                if (fileTypeKey != null)
                {
                    fileTypeKey.Close();
                }
                if (extensionKey != null)
                {
                    extensionKey.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Remove the last backslash from a path. Root paths are not modified.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public static string RemoveLastBackslash(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            string result = path;

            // A single "\" is left alone because of the length check, but "C:\" becomes "C:".
            if (path.Length > 1 && path[path.Length - 1] == Path.DirectorySeparatorChar)
            {
                result = path.Substring(0, path.Length - 1);
            }

            return result;
        }

        /// <summary>
        /// Deletes a folder when that folder is empty. If the folder is not empty, deletion will fail silently.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static void DeleteFolderIfEmpty(string folder)
        {
            try
            {
                if (Directory.Exists(folder))
                {
                    DirectoryInfo info = new DirectoryInfo(folder);
                    FileSystemInfo[] infos = info.GetFileSystemInfos();
                    if (infos.Length == 0)
                    {
                        Directory.Delete(folder);
                    }
                }
            }
            catch (Exception)
            {
                // Suppressed, there nothing much we can do anyway
            }
        }

        /// <summary>
        /// Returns a formatted size string in kilobytes.
        /// </summary>
        public static string GetSizeStringKB(long size)
        {
            // Any non-zero size under 1 KB shows as 1 KB, and so does zero or a negative size. For
            // example, 0 bytes shows as "1 KB" and 1536 bytes as "1 KB".
            long kb = size / 1024;
            if (kb < 1)
            {
                kb = 1;
            }
            return String.Format(CultureInfo.CurrentCulture, "{0:n0} {1}", kb, Properties.Resources.SizeString_KB);
        }

        /// <summary>
        /// Returns a formatted size string in GB
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public static string GetSizeStringGB(long size)
        {
            // Sizes under 1 GB are rounded up to 1 GB for display. Other sizes truncate, so 2.9 GB
            // shows as "2 GB".
            long gb = size / OneGB;
            if (gb < 1)
            {
                gb = 1;
            }
            return String.Format(CultureInfo.CurrentCulture, "{0:n0} {1}", gb, Properties.Resources.SizeString_GB);
        }

        /// <summary>
        /// Returns a formatted string to an arbitary number of decimals in the largest
        /// unit size we can use. The largest unit we can use is GB, this huge size is
        /// more than sufficient for our purposes - it gives us plenty of space.
        /// </summary>
        /// <param name="size">The size to convert, in bytes.</param>
        /// <param name="decimalPlaces">The number of decimal places to format.</param>
        public static string GetSizeString(long size, int decimalPlaces)
        {
            string result = String.Empty;
            if (size < 0)
            {
                result = String.Empty;
            }
            else
            {
                double convSize = size;
                string unitName = Properties.Resources.SizeString_KB;

                // The smallest unit is KB, and a unit steps up only above 1024. For example,
                // 1048576 bytes is exactly 1024 KB and stays "1,024.00 KB". 5 GB shows as "5.00
                // GB". Negative sizes give an empty string.
                convSize = convSize / 1024;
                if (convSize > 1024)
                {
                    convSize = convSize / 1024;
                    unitName = Properties.Resources.SizeString_MB;
                }
                if (convSize > 1024)
                {
                    convSize = convSize / 1024;
                    unitName = Properties.Resources.SizeString_GB;
                }

                result = convSize.ToString("n" + decimalPlaces.ToString(CultureInfo.CurrentCulture), CultureInfo.CurrentCulture) + " " + unitName;
            }

            return result;
        }

        /// <summary>
        /// Returns the drive letter, in uppercase, of the system drive as a character.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate"),
         SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters"),
        ]
        public static char GetSystemDriveLetter()
        {
            // The letter is taken from the System folder path and is not upper-cased here. A
            // lower-case letter fails the A-Z check and throws.
            char result = (Environment.GetFolderPath(Environment.SpecialFolder.System) + Path.DirectorySeparatorChar)[0];
            if ((result < 'A' || result > 'Z') && result != '/')
            {
                throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, "System drive letter is {0}, expected A-Z", result));
            }
            return result;
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public static InternalPathState GetInternalPathState(string path, LocalCtrl.LocalCtrlFile lcf)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            if (lcf == null)
            {
                throw new ArgumentNullException("lcf");
            }

            return GetInternalPathState(path, null, lcf, null);
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters"),
         SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        public static InternalPathState GetInternalPathState(string path, LocalCtrl.LcfGroup lcfGroup,
            List<ushort> backupObjectIds)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            if (lcfGroup == null)
            {
                throw new ArgumentNullException("lcfGroup");
            }

            return GetInternalPathState(path, lcfGroup, null, backupObjectIds);
        }


        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        private static InternalPathState GetInternalPathState(string path, LocalCtrl.LcfGroup lcfGroup,
            LocalCtrl.LocalCtrlFile lcf, List<ushort>backupObjectIds)
        {
            InternalPathState result = InternalPathState.None;

            LocalCtrl.PathData pd;
            // Exactly one of lcfGroup and lcf is non-null, as the public overloads guarantee, so
            // lcf being null selects the group path lookup.
            if (lcf == null)
            {
                pd = lcfGroup.GetPathData(path, backupObjectIds);
            }
            else
            {
                pd = lcf.GetPathData(path);
            }

            // Explanation: HasIncludedFiles and HasIncludedSubfolders are both
            // based on the parent being included, which is quicker to calculate,
            // versus HasExcludedFiles and HasExcludedSubfolders, which are based on
            // the parent being excluded which is much slower to calculate.
            // Thus, where it's appropriate we don't calculate these values to allow
            // this routine to return quickly.

            if (pd.IsIncluded == false && pd.IsExcluded == false)
            {
                if (pd.HasIncludedFiles || pd.HasIncludedSubfolders)
                {
                    result = InternalPathState.Some;
                }
                else
                {
                    result = InternalPathState.None;
                }
            }
            else if (pd.IsIncluded == true && pd.IsExcluded == false)
            {
                if (pd.HasExcludedFiles || pd.HasExcludedSubfolders)
                {
                    result = InternalPathState.Some;
                }
                else
                {
                    result = InternalPathState.All;
                }
            }
            else if (pd.IsIncluded == false && pd.IsExcluded == true)
            {
                if (pd.HasIncludedFiles || pd.HasIncludedSubfolders)
                {
                    result = InternalPathState.Some;
                }
                else
                {
                    result = InternalPathState.None;
                }
            }
            else
            {
                // Being both included and excluded at once is treated as a broken invariant of
                // GetPathData rather than as a state to display, so it throws instead of guessing.
                throw new InvalidOperationException("GetPathData returned true for both isPathIncluded and isPathExcluded, path is " + path);
            }

            // This runs only for the group overload, which is the only caller that passes
            // backupObjectIds. A folder that looks fully included is checked against the backup
            // index. If any source files are counted as excluded there, the folder is downgraded
            // to Some.
            if (result == InternalPathState.All && backupObjectIds != null)
            {
                // Check for files that aren't in the last instance of this
                // backup set.

                List<ushort> folderSets = lcfGroup.GetFolderFileSetList(path);
                // Folder set 0 stands for the path being included directly rather than through a
                // folder file set, so it is added to the list passed to CountFiles only when the
                // group includes the path at set 0.
                if (lcfGroup.IsPathIncluded(0, path))
                {
                    folderSets.Add(0);
                }

                int partnerGuid;
                BackupIndexType indexType;
                if (UserSettings.Settings.RestoreIsRemote)
                {
                    partnerGuid = UserSettings.Settings.RemoteRestorePartnerId;
                    indexType = BackupIndexType.RemoteIndex;
                }
                else
                {
                    partnerGuid = -1;
                    indexType = BackupIndexType.LocalIndex;
                }

                ZalvoRix.BackupIndex index = UserSettings.Settings.BackupIndexManager.GetBackupIndexForSerial(
                    lcfGroup.SerialNumber, partnerGuid, indexType);

                int sourceFolderCount = 0;
                int sourceFilesIncluded = 0;
                int sourceFilesExcluded = 0;
                int totalFileCount = 0;

                index.CountFiles(path, folderSets.ToArray(), 0,
                    ref sourceFolderCount, ref sourceFilesIncluded,
                    ref sourceFilesExcluded, ref totalFileCount, true);

                if (sourceFilesExcluded > 0)
                {
                    // There were some files in the source that were not included
                    result = InternalPathState.Some;
                }
            }

            return result;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes"),
        SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public static string LocalizedDriveType(DriveType type)
        {
            string result = String.Empty;

            try
            {
                switch (type)
                {
                    case DriveType.CDRom:
                    {
                        result = Properties.Resources.DriveType_CDRom;
                        break;
                    }
                    case DriveType.Fixed:
                    {
                        result = Properties.Resources.DriveType_Fixed;
                        break;
                    }
                    case DriveType.Network:
                    {
                        result = Properties.Resources.DriveType_Network;
                        break;
                    }
                    case DriveType.Removable:
                    {
                        result = Properties.Resources.DriveType_Removable;
                        break;
                    }
                    // No-root, RAM and unknown drive types have no display name and yield an empty
                    // string, which the display code treats as "no type".
                    case DriveType.NoRootDirectory:
                    {
                        break;
                    }
                    case DriveType.Ram:
                    {
                        break;
                    }
                    case DriveType.Unknown:
                    {
                        break;
                    }
                    default:
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                result = String.Empty;
                DiagHelper.LogException(DiagSeverity.Warning, "LocalizedDriveType failed", ex);
            }

            return result;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes"),
         SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters"),
        ]
        public static string GetDriveDisplayString(string serial)
        {
            if (serial == null)
            {
                throw new ArgumentNullException("serial");
            }

            string displayStr = serial;
            try
            {
                DriveInfo drive = Win32Helper.GetDriveInfoForSerial(serial);
                if (drive != null)
                {
                    // A serial that maps to a drive on this machine shows its letter and label.
                    // Otherwise only the formatted serial is shown, and any failure falls back to
                    // the raw serial.
                    displayStr = GetDriveDisplayString(drive.RootDirectory.FullName, drive.VolumeLabel,
                        serial, LocalizedDriveType(drive.DriveType));
                }
                else
                {
                    // Failed to find the serial number on this machine, but it could be a disk
                    // from another machine so that's no reason to give up.
                    displayStr = GetSerialDisplayString(serial);
                }
            }
            catch
            {
                // Swallow any exception here - we just display the serial instead.
                displayStr = serial;
            }

            return displayStr;
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public static string GetDriveDisplayString(string driveRoot, string driveVolumeLabel,
            string driveSerialNumber, string driveType)
        {
            string result = String.Empty;

            if (driveRoot == null)
            {
                throw new ArgumentNullException("driveRoot");
            }

            if (driveVolumeLabel == null) { driveVolumeLabel = String.Empty; }
            if (driveSerialNumber == null) { driveSerialNumber = String.Empty; }
            if (driveType == null) { driveType = String.Empty; }

            string driveDisplayStr;
            string driveDescr;

            // Create a format string for display purposes showing the drive letter or
            // serial number if no letter is available.
            if (driveRoot.Length >= 1 && driveRoot[0] != '\0')
            {
                driveDisplayStr = String.Format(CultureInfo.InvariantCulture, "{0}:", driveRoot[0]);
            }
            else if (driveSerialNumber.Length > 0)
            {
                driveDisplayStr = GetSerialDisplayString(driveSerialNumber);
            }
            else
            {
                driveDisplayStr = driveRoot;
            }

            // The label is preferred over the drive type in the parentheses form, for example
            // "Data (D:)".
            if (driveVolumeLabel.Length == 0 && driveType.Length == 0)
            {
                result = driveDisplayStr;
            }
            else
            {
                // Create a drive description showing the label if one is available, otherwise
                // the drive type.
                if (driveVolumeLabel.Length > 0)
                {
                    driveDescr = driveVolumeLabel;
                }
                else
                {
                    driveDescr = driveType;
                }

                result = String.Format(CultureInfo.CurrentCulture, "{0} ({1})", driveDescr, driveDisplayStr);
            }
            return result;
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public static string GetSerialDisplayString(string serial)
        {
            string result = String.Empty;
            // The serial is split after four characters. Serials of four characters or fewer give
            // an empty string rather than the serial itself.
            if (serial != null && serial.Length > 4)
            {
                result = serial.Substring(0, 4) + "-" + serial.Substring(4);
            }
            return result;
        }

        /// <summary>
        /// When dealing with lcf files we need to ensure there is no trailing
        /// backslash UNLESS the string is a drive letter and the match is case
        /// insensitive so we'll lower case it.  This will make tests much more
        /// reliable.
        /// </summary>
        /// <returns>The tidied path</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes"),
         SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters"),
        ]
        public static string TidyLcfPath(string path)
        {
            // A null path throws inside the try block, is logged, and null is returned.
            string tidied = path;
            try
            {
                // The length check of more than 3 keeps a drive root such as "c:\" intact, while
                // "c:\data\" becomes "c:\data". The result is lower-cased because LCF path
                // matching is case-insensitive.
                if (tidied.Length > 3 && tidied[tidied.Length - 1] == Path.DirectorySeparatorChar)
                {
                    tidied = tidied.Substring(0, tidied.Length - 1);
                }

                tidied = tidied.ToLower(CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                tidied = path;
                DiagHelper.LogException(DiagSeverity.Warning, "Exception in TidyLcfPath", ex);
            }

            return tidied;
        }

        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly")]
        public static bool CaseInsensitiveCharCompare(char a, char b)
        {
            // Upper-casing uses the invariant culture, so the result does not depend on the user's
            // locale. Turkish dotted and dotless i, for example, are not treated as equal.
            char upperA = Char.ToUpper(a, CultureInfo.InvariantCulture);
            char upperB = Char.ToUpper(b, CultureInfo.InvariantCulture);
            return (upperA == upperB);
        }

        #endregion
    }
}
