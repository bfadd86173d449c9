/*
 * Lists live drives, folders and files from the local disk for the same control. Drives come from
 * Win32Helper and folder contents from System.IO.DirectoryInfo. The directory and file listings
 * ignore the serial and includeDeleted arguments, and the version lookup always returns null.
 * Every listing method logs any exception and returns null, so a null result means either "nothing
 * here" or "could not read". The two Contains checks turn that null into false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using CyveNix;
using ElvaTor;

namespace WelteLix {
    /// <summary>
    /// A sample DelegateFilesystemBase provider that works with the normal filesystem.
    /// </summary>
    public class DelegateFilesystemFilesystem : DelegateFilesystemBase {

        #region ZalmeliaFilesystemDelegates

        [SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes" )]
        [SuppressMessage( "Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters" )]
        public override ZalmeliaSetSelectDriveInfo[] DelGetDrives( bool includeDeleted ) {
            ZalmeliaSetSelectDriveInfo[] drives = null;
            try {
                // Only fixed and removable drives are requested, so drives of any other type never
                // appear in the list.
                List<ZalmeliaDriveInfo> drv = Win32Helper.GetDrives(GetDrivesOfType.FixedAndRemovable);
                // With no drives found, the method returns null rather than an empty array.
                if( drv.Count > 0 ) {
                    List<ZalmeliaSetSelectDriveInfo> driveInfo = new List<ZalmeliaSetSelectDriveInfo>( drv.Count );
                    foreach( ZalmeliaDriveInfo zalmeliaDrive in drv ) {
                        // The root path is used as the drive's path and DriveInfo.Name as its
                        // display name. For drive C both read "C:\".
                        driveInfo.Add( new ZalmeliaSetSelectDriveInfo( zalmeliaDrive.DriveInfo.RootDirectory.FullName,
                            zalmeliaDrive.DriveInfo.Name, MiscHelper.LocalizedDriveType(
                            zalmeliaDrive.DriveInfo.DriveType ), zalmeliaDrive.Serial,
                            zalmeliaDrive.DriveInfo.VolumeLabel ) );
                    }
                    if( driveInfo.Count > 0 ) {
                        drives = new ZalmeliaSetSelectDriveInfo[driveInfo.Count];
                        driveInfo.CopyTo( drives );
                    }
                }
            }
            catch( Exception eGetInfo ) {
                // return null.
                drives = null;
                DiagHelper.LogException( DiagSeverity.FirstChance, "DelegateFilesystemFilesystem.DelGetDrives failed", eGetInfo );
            }
            return drives;
        }

        [SuppressMessage( "Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters" )]
        [SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes" )]
        public override ZalmeliaSetSelectDirectoryInfo[] DelGetDirectories( string serial, string path, bool includeDeleted ) {
            ZalmeliaSetSelectDirectoryInfo[] dirs = null;
            try {
                // GetDirectories throws when the path is missing or cannot be read. The catch then
                // returns null for the whole listing.
                DirectoryInfo dirInfo = new DirectoryInfo( path );
                DirectoryInfo[] directories = dirInfo.GetDirectories();
                List<ZalmeliaSetSelectDirectoryInfo> dirList = new List<ZalmeliaSetSelectDirectoryInfo>();
                foreach( DirectoryInfo subdirect in directories ) {
                    // Reparse points and offline folders are skipped. This keeps browsing from
                    // descending through junctions or symbolic links, or touching folders whose
                    // data is not held locally.
                    if( ( subdirect.Attributes & FileAttributes.ReparsePoint ) != FileAttributes.ReparsePoint
                        && ( subdirect.Attributes & FileAttributes.Offline ) != FileAttributes.Offline ) {
                        dirList.Add( new ZalmeliaSetSelectDirectoryInfo( subdirect.FullName, subdirect.Name, subdirect.LastWriteTime ) );
                    }
                }
                // An empty result gives null, which DelDirectoryContainsDirectories reads as "no
                // subfolders".
                if( dirList.Count > 0 ) {
                    dirs = new ZalmeliaSetSelectDirectoryInfo[dirList.Count];
                    dirList.CopyTo( dirs );
                }
            }
            catch( Exception eGetInfo ) {
                // return null.
                dirs = null;
                DiagHelper.LogException( DiagSeverity.FirstChance, "DelegateFilesystemFilesystem.DelGetDirectories failed", eGetInfo );
            }
            return dirs;
        }

        [SuppressMessage( "Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters" )]
        [SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes" )]
        public override ZalmeliaSetSelectFileInfo[] DelGetFiles( string serial, string path, bool includeDeleted ) {
            ZalmeliaSetSelectFileInfo[] files = null;
            try {
                DirectoryInfo dirInfo = new DirectoryInfo( path );
                // Unlike the directory listing, no attribute filter is applied, so every file
                // GetFiles returns is listed.
                FileInfo[] fileInfo = dirInfo.GetFiles();
                if( fileInfo.Length > 0 ) {
                    // The array is sized to the exact file count and keeps the order GetFiles
                    // returned, with no sort.
                    files = new ZalmeliaSetSelectFileInfo[fileInfo.Length];
                    for( int iLoop = 0; iLoop < fileInfo.Length; iLoop++ ) {
                        files[iLoop] = new ZalmeliaSetSelectFileInfo( fileInfo[iLoop].FullName,
                            fileInfo[iLoop].Name, FileTypeForExtension( fileInfo[iLoop].Extension ),
                            fileInfo[iLoop].Length, fileInfo[iLoop].LastWriteTime );
                    }
                }
            }
            catch( Exception eGetInfo ) {
                // return null.
                files = null;
                DiagHelper.LogException( DiagSeverity.FirstChance, "DelegateFilesystemFilesystem.DelGetFiles failed", eGetInfo );
            }
            return files;
        }

        /// <summary>
        /// The live filesystem keeps no backup versions, so callers always get null here.
        /// </summary>
        public override ZalmeliaSetSelectFileInfo[] DelGetFileVersions( string serial, string path ) {
            // no versions on the filesystem!
            return null;
        }

        public override bool DelDirectoryContainsFiles( string serial, string path, bool includeDeleted ) {
            // This enumerates every file in the folder only to test for one. A read error counts
            // as false.
            if( DelGetFiles( serial, path, includeDeleted ) != null ) {
                return true;
            }
            return false;
        }

        public override bool DelDirectoryContainsDirectories( string serial, string path, bool includeDeleted ) {
            // This lists every subfolder just to test for one. An unreadable path yields false.
            if( DelGetDirectories( serial, path, includeDeleted ) != null ) {
                return true;
            }
            return false;
        }

        #endregion

    } // class DelegateFilesystemFilesystem
}
