using System;
using System.Globalization;
using System.Collections.Generic;
using System.Text;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Security;
using System.Security.Permissions;
using System.Threading;
using System.Configuration.Install;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace ElvaTor
{
    public sealed class PathUtils
    {
        /// <summary>
        /// Thrown when a path that should name a file has no file-name part.
        /// </summary>
        public class UtilsInvalidFilename : Exception
        {
            public UtilsInvalidFilename(string msg) : base (msg)
            {

            }
        }

        /// <summary>
        /// Filled lazily on first use; a race only causes a redundant assignment of the same value.
        /// </summary>
        public static char[] m_InvalidFileChars;
        public static char[] m_InvalidPathChars;
        
        private PathUtils()
        {
        }

        /// <summary>
        /// This method is used to change ZalmeliaServer or ZalmeliaClient full
        /// file path (\\share\file) to upper case to distinguish diff paths and files.
        /// </summary>
        public static string ProcessPath(string path, bool isFile)
        {
            return ProcessPath(path, isFile, true, true, true);
        }

        public static string ProcessPath(string path, bool isFile, bool doValidPathChecks)
        {
            return ProcessPath(path, isFile, true, true, doValidPathChecks);
        }

        public static string ProcessPath(string path, bool isFile, bool includesPath, bool setUpperCase)
        {
            return ProcessPath(path, isFile, includesPath, setUpperCase, true);
        }
        
        /// <summary>
        /// Appends a trailing separator to folders, checks characters and rootedness when asked,
        /// and, where file names ignore case (Windows), upper-cases with the invariant culture so that differently cased paths compare
        /// equal.
        /// </summary>
        public static string ProcessPath(string path, bool isFile, bool includesPath, bool setUpperCase, bool doValidPathChecks)
        {
            string validFileName;
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }
            //convert string instance into its normalized form Unicode normalization form C
            path = path.Normalize();
            if (isFile == false)
            {
                string DirectorySeparatorChar;
                // Folders always end with one separator, so "C:\a" and "C:\a\" map to the same
                // key.
                if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    DirectorySeparatorChar = Path.DirectorySeparatorChar.ToString();
                    path += DirectorySeparatorChar;
                }
            }
            else
            {
                if (doValidPathChecks)
                {
                    validFileName = Path.GetFileName(path);
                    if (string.IsNullOrEmpty(validFileName))
                    {
                        throw new UtilsInvalidFilename("ElvaTor::processPath:Path expected a filename");
                    }
                    if (m_InvalidFileChars == null)
                    {
                        m_InvalidFileChars = Path.GetInvalidFileNameChars();

                    }
                    if (validFileName.IndexOfAny(m_InvalidFileChars) != -1)
                    {
                        throw new ArgumentException("ElvaTor::processPath invalid character");
                    }
                }
            }

            if (doValidPathChecks)
            {
                if (m_InvalidPathChars == null)
                {
                    m_InvalidPathChars = Path.GetInvalidPathChars();
                }
                // Only the folder part is checked here; the file name was checked above against
                // the stricter file-name set.
                if (GetFolderName(path).IndexOfAny(m_InvalidPathChars) != -1)
                {
                    throw new ArgumentException("ElvaTor::processPath invalid character");
                }
                if (includesPath == true)
                {
                    if (!Path.IsPathRooted(path))
                    {
                        throw new ArgumentException("ElvaTor::processPath invalid path");
                    }
                }
            }
            if (setUpperCase && Path.DirectorySeparatorChar == '\\')
            {
                path = path.ToUpperInvariant();
            }
            return path;
        }

        /// <summary>
        /// Puts the drive letter in place of the path's first character; a path rooted at '/' has no
        /// drive letter and is returned unchanged.
        /// </summary>
        public static string SetDriveLetter(string path, char drive)
        {
            if (path.StartsWith("/", StringComparison.Ordinal))
                return path;
            return drive.ToString(CultureInfo.InvariantCulture) + path.Substring(1);
        }

        /// <summary>
        /// The root folder of a drive: "D:\" for a drive letter, "/" for this machine's '/' drive.
        /// </summary>
        public static string GetDriveRoot(char drive)
        {
            return drive == '/' ? "/" : drive.ToString(CultureInfo.InvariantCulture) + ":\\";
        }

        /// <summary>
        /// A separator at index 2 or less is kept, so "C:\file" gives "C:\" and not "C:", which
        /// would mean the current directory on the drive.
        /// </summary>
        public static string GetFolderName(string pathAndFilename)
        {
            if (pathAndFilename == null)
            {
                throw new ArgumentNullException("pathAndFilename");
            }
            int lastIndexOfSlash = pathAndFilename.LastIndexOf(Path.DirectorySeparatorChar);
            if (lastIndexOfSlash != -1)
            {
                if (lastIndexOfSlash > 2)
                {
                    return pathAndFilename.Substring(0, lastIndexOfSlash);
                }
                else
                {
                    return pathAndFilename.Substring(0, lastIndexOfSlash + 1);
                }
            }
            else
            {
                return pathAndFilename;
            }
        }

        /// <summary>
        /// Goes up two levels from a file path, e.g. "C:\a\b\f.txt" gives "C:\a\"; returns "." when
        /// there is no such level.
        /// </summary>
        public static string GetParentFolder(string path)
        {
            string dirName;
            dirName = Path.GetDirectoryName(path);
            if (string.IsNullOrEmpty(dirName))
            {
                //return "." for current directory
                dirName = ".";
                return dirName;
            }
            else
            {
                dirName = Path.GetDirectoryName(dirName);
                if (string.IsNullOrEmpty(dirName))
                {
                    dirName = ".";
                }
                else
                {
                    string dirSep;
                    if (!dirName.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    {
                        dirSep = Path.DirectorySeparatorChar.ToString();
                        dirName += dirSep;
                    }
                }
            }
            return dirName;
        }

        /// <summary>
        /// Returns the name of the folder that directly contains the file with a trailing
        /// separator, e.g. "C:\a\b\f.txt" gives "b\"; for a path with no folder part it returns a
        /// copy of the input.
        /// </summary>
        public static string GetSubFolder(string path)
        {
            string folderName;
            //GetDirectoryName returns path without filename
            folderName = Path.GetDirectoryName(path);
            if (string.IsNullOrEmpty(folderName))
            {
                folderName = string.Copy(path);
                return folderName;
            }
            else
            {
                folderName = Path.GetFileName(folderName);
                if (string.IsNullOrEmpty(folderName))
                {
                   folderName = string.Copy(path);
                }
                else
                {
                    string dirSep;
                    if (!folderName.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    {
                        dirSep = Path.DirectorySeparatorChar.ToString();
                        folderName += dirSep;
                    }
                    
                }
            }
            return folderName;
        }

        public static string AddSuffix(string filename, string suffix)
        {
            int index;
            string outFilename;
            // Splits at the first dot, so "a.tar.gz" with suffix "x" becomes "a_x.tar.gz".
            index = filename.IndexOf('.');
            if (index == -1)
            {
                outFilename = filename + "_" + suffix;
            }
            else
            {
                string name, extension;
                name = filename.Substring(0, index);
                extension = filename.Substring(index);
                outFilename = name + "_" + suffix + extension;
            }
            return outFilename;
        }

        public static string GetNetworkDriveUNCName(string driveLetter)
        {
            if (string.IsNullOrEmpty(driveLetter))
            {
                throw new ArgumentNullException(driveLetter);
            }
            if (driveLetter.Length == 2 && driveLetter[1] == ':')
            {
                StringBuilder netWorkDriveUNCName;
                // The size is in characters and matches the StringBuilder capacity.
                int size = 260;
                netWorkDriveUNCName = new StringBuilder(260);
                // The result code is ignored; for a drive that is not mapped the builder stays
                // empty and an empty string is returned.
                NativeMethods.WNetGetConnection(driveLetter, netWorkDriveUNCName, ref size);
                return netWorkDriveUNCName.ToString();
            }
            else
            {
                throw new ArgumentException("driveLetter format must be drive:");
            }
        }

        public static string GetUncPath(string driveLetterPath)
        {
            if (string.IsNullOrEmpty(driveLetterPath))
            {
                throw new ArgumentNullException(driveLetterPath);
            }
            if (driveLetterPath.Length >= 3 && driveLetterPath[1] == ':')
            {
                // Keeps everything after "X:", e.g. "Z:\dir\f" becomes the UNC share followed by
                // "\dir\f".
                return GetNetworkDriveUNCName(driveLetterPath.Substring(0, 2)) + driveLetterPath.Substring(2, driveLetterPath.Length - 2);
            }
            else
            {
                throw new ArgumentException("driveLetter format must be drive:");
            }
        }

        public static string GetUncHostName(string uncPath)
        {
            int index;
            string hostName = null;
            // Needs at least "\\h\" to hold a host; the result is null if there is no second
            // separator.
            if (!string.IsNullOrEmpty(uncPath) && (uncPath.Length >= 4 && uncPath[0] == Path.DirectorySeparatorChar && uncPath[1] == Path.DirectorySeparatorChar))
            {
                index = uncPath.IndexOf(Path.DirectorySeparatorChar, 2);
                if (index != -1)
                {
                    hostName = uncPath.Substring(2, index - 2);
                }
            }
            return hostName;
        }

        public static string GetPhysicalPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new System.ArgumentNullException("path");
            }
            string filter;
            StringBuilder targetPath;
            string drive;
            string rootPath = System.IO.Path.GetPathRoot(path);
            if (string.IsNullOrEmpty(rootPath))
            {
                throw new ArgumentException("path must be rooted", "path");
            }
            // A path rooted at '/' has no drive letter that a subst or network mapping could stand for.
            if (rootPath == "/")
            {
                return path;
            }
            // QueryDosDevice takes "C:", not "C:\".
            drive = rootPath.Replace("\\", "");
            if (drive.Length != 2 || drive[1] != ':')
            {
                return path;
            }
            filter = "\\??\\";
            targetPath = new StringBuilder(260);
            if (NativeMethods.QueryDosDevice(drive, targetPath, targetPath.Capacity) != 0)
            {
                // Local drives map to "\??\C:\..." for a subst; removing that prefix gives the
                // real target folder.
                if (targetPath.ToString().StartsWith(filter))
                {
                    return Path.Combine(targetPath.ToString().Remove(0, filter.Length), path.Replace(Path.GetPathRoot(path), ""));
                }
                else
                {
                    filter = GetNetworkDriveUNCName(drive);
                    if (string.IsNullOrEmpty(filter))
                    {
                        // The path is returned unchanged when the drive is neither a subst nor a
                        // mapped network drive.
                        return path;
                    }
                    return Path.Combine(filter, path.Replace(Path.GetPathRoot(path), ""));
                }
            }
            else
            {
                //query dos device is failed.
                filter = GetNetworkDriveUNCName(drive);
                if (string.IsNullOrEmpty(filter))
                {
                    return path;
                }
                return Path.Combine(filter, path.Replace(Path.GetPathRoot(path), ""));
            }
        }

        //This method expects path in form of "X:" i.e.,drive letter 
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsNetworkDrive(string path)
        {
            if (!string.IsNullOrEmpty(path) && path.Length >= 2 && path[1] == Path.VolumeSeparatorChar)
            {
                DriveInfo dInfo;
                dInfo = new DriveInfo(path.Substring(0, 2));
                if (dInfo != null && dInfo.DriveType == System.IO.DriveType.Network)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            // A path rooted at '/' has no drive letter and no network drive.
            else if (!string.IsNullOrEmpty(path) && path[0] == '/')
            {
                return false;
            }
            else
            {
                throw new ArgumentException("Invalid Path: " + path, "path");
            }
        }

        //Check whether any ready fixed drive is formatted with NTFS.
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsNTFSDriveAvailable()
        {
            int index;
            DriveInfo driveInfo;
            DriveInfo[] drives;
            // Drives that are not ready are skipped, because reading DriveFormat on them throws.
            drives = DriveInfo.GetDrives();
            for (index = 0; index < drives.Length; index++)
            {
                driveInfo = drives[index];
                if (driveInfo.DriveType == DriveType.Fixed)
                {
                    if (driveInfo.IsReady && (string.Compare(driveInfo.DriveFormat, "NTFS")) == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        //@param recursive - true, deletes the directory, subdirecotries and all the files.
        public static void DeleteDirectory(string path, bool recursive)
        {
            int index;
            bool success = true;
            int maxRetry;
            Exception errorException = null;
            maxRetry = 10;
            int sleepTime = 1000;
            // Up to ten tries one second apart, for handles that another process or an indexer may
            // still be holding briefly.
            for (index = 0; index < maxRetry; index++)
            {
                try
                {
                    // The final try first forces a collection so that finalizers can release
                    // handles left open by this process.
                    if (index == maxRetry - 1)
                    {
                        GC.Collect();
                    }
                    Directory.Delete(path, recursive);
                    return;
                }
                catch (Exception e)
                {
                    errorException = e;
                    success = false;
                }
                if (success) { break; }
                Thread.Sleep(sleepTime);
            }
            if (success == false)
            {
                // Only the last exception is rethrown, after about nine seconds of retries.
                throw errorException;
            }
        }
    }
}
