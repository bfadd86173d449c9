using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using ZalvoRix;
using CyveNix;
using ElvaTor;

namespace WelteLix {
    /// <summary>
    /// A standard Filesystem delegates implementation for ZalmeliaFilesystemControl that works
    /// with the BKIND backup index.
    /// </summary>
    [SuppressMessage( "Microsoft.Naming", "CA1705:LongAcronymsShouldBePascalCased" )]
    public class DelegateFilesystemBKIND : DelegateFilesystemBase {

        #region Members

        /// <summary>
        /// Maps a drive serial to the drive letter recorded in its backup index header. Paths from
        /// the control carry the currently mapped letter, and the folder, file and version queries
        /// swap it for this one. Entries are added only by DelGetDrives, so those queries fail for
        /// a serial until drives have been listed.
        /// </summary>
        Dictionary<string, char> _serialToOriginal;
        /// <summary>
        /// Null means every backup item is shown; a single id limits folders and files to that
        /// backup item.
        /// </summary>
        ushort[] _idsToDisplay = null;
        /// <summary>
        /// -1 means no partner filter, so every known drive is listed. Otherwise only drives whose
        /// location has this partner id are listed.
        /// </summary>
        int _backupPartnerID;
        BackupIndexType _indexType;

        #endregion

        /// <summary>
        /// Creates a default instance of the BKIND delegates.
        /// </summary>
        /// <param name="restoreMode">True if performing a restore, false if performing
        ///     a backup.</param>
        public DelegateFilesystemBKIND( bool restoreMode ) {
            // initialize the SerialToOriginal dictionary.
            _serialToOriginal = new Dictionary<string, char>();
            // Defaults give a local backup-index view with no partner filter; only a remote
            // restore changes both.
            _backupPartnerID = -1;
            _indexType = BackupIndexType.Filesystem;
            if( restoreMode && UserSettings.Settings.RestoreIsRemote ) {
                _backupPartnerID = UserSettings.Settings.RemoteRestorePartnerId;
                _indexType = BackupIndexType.Remote;
            }
        }

        /// <summary>
        /// Creates a version of the BKIND delegates that looks only for files
        /// from a certain BackupItem.
        /// </summary>
        /// <param name="idToDisplay">The BackupItem of interest.</param>
        /// <param name="restoreMode">True if doing a restore; false if doing a backup.</param>
        public DelegateFilesystemBKIND( BackupItemId idToDisplay, bool restoreMode )
            : this( restoreMode ) {
            // The cast assumes the BackupItemId value fits in a ushort.
            _idsToDisplay = new ushort[] { (ushort)idToDisplay };
        }

        #region ZalmeliaFilesystemDelegates

        /// <summary>
        /// Get drives using information from the BKIND database.
        /// </summary>
        /// <returns>Array of drives.</returns>
        [SuppressMessage( "Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters" )]
        [SuppressMessage( "Wintellect.PerformanceRules", "Wintellect1000:AvoidBoxingAndUnboxingInLoops" )]
        [SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes" )]
        public override ZalmeliaSetSelectDriveInfo[] DelGetDrives( bool includeDeleted ) {
            // Stays null when no drive qualifies, and callers treat null as an empty list.
            ZalmeliaSetSelectDriveInfo[] drives = null;
            try {
                List<ZalmeliaSetSelectDriveInfo> driveList = new List<ZalmeliaSetSelectDriveInfo>();
                bool deleted = false;
                bool removed = false;

                // get all of the known drives.
                List<BackupIndexLocation> knownDrives =
                    UserSettings.Settings.BackupIndexManager.GetKnownLocations( _indexType );

                // header record.
                HeaderRecord header;

                // A drive is skipped, with a log entry, if its index header cannot be read or its
                // serial has no redirector mapping.
                foreach( BackupIndexLocation driveLocation in knownDrives ) {

                    // Using fresh state for each drive.
                    deleted = false;
                    // Reset on each pass so one drive's flags never carry over to the next.
                    removed = false;

                    // make sure that we want to include this drive
                    if( _backupPartnerID == -1 || _backupPartnerID == driveLocation.BackupPartnerId ) {

                        // try to get the backup index for this serial number.
                        if( UserSettings.Settings.BackupIndexManager.GetBackupIndexForSerial(
                            driveLocation.Serial, _backupPartnerID, _indexType ).GetHeader( out header ) ) {

                            // verify that there's a mapping for this serial number.
                            if( UserSettings.Settings.RedirectorManager.IsSerialMapped( driveLocation.Serial ) ) {

                                // see if we need to map this serial to original drive letter
                                if( !_serialToOriginal.ContainsKey( driveLocation.Serial ) ) {
                                    // The first header seen for a serial wins, and later drives
                                    // with the same serial keep that letter.
                                    _serialToOriginal.Add( driveLocation.Serial, header.HintDriveLetter );
                                }

                                // Builds a root such as "E:\" from the letter the serial is mapped
                                // to now, which can differ from the letter saved in the header.
                                string drivePath = PathUtils.GetDriveRoot(
                                    UserSettings.Settings.RedirectorManager.GetMappedDriveLetterForSerial(
                                        driveLocation.Serial ) );

                                // get the set list, too.
                                ushort[] SetList = null;
                                // "." asks the index for the record of the drive root itself,
                                // which carries the set list and the deleted and removed flags for
                                // the whole drive.
                                List<FolderRecord> folder = UserSettings.Settings.BackupIndexManager
                                    .GetBackupIndexForSerial( driveLocation.Serial,
                                        _backupPartnerID, _indexType ).GetFoldersInFolder( ".", _idsToDisplay );

                                // With zero records or more than one, the set list stays null and
                                // both flags stay false.
                                if( folder.Count == 1 ) {
                                    SetList = folder[0].FileSetList;

                                    // we use this even if it isn't true so we can tell if the folder doesn't
                                    // exist in this backup at all.
                                    if( folder[0].FolderIncludesOnlyDeleteFiles ) {
                                        deleted = true;
                                    }
                                    if( folder[0].FolderIncludesOnlyRemovedFiles ) {
                                        removed = true;
                                    }
                                }

                                // don't bother returning a drive if it has no content that we
                                // want to display.
                                if( ( !deleted || includeDeleted ) 
                                    && !removed
                                    && ( DelDirectoryContainsFiles( driveLocation.Serial, drivePath, includeDeleted )
                                        || DelDirectoryContainsDirectories( driveLocation.Serial, drivePath, includeDeleted ) )) {
                                    // A drive is listed only if its root has visible files or
                                    // subfolders. That check runs a full file and folder query on
                                    // the root of every drive.
                                    driveList.Add( new ZalmeliaSetSelectDriveInfo( drivePath, drivePath,
                                        Properties.Resources.ZalmeliaRestoreDriveType,
                                        driveLocation.Serial, header.VolumeLabel, deleted, SetList ) );
                                }
                            }
                            else {
                                // can't do anything, we don't know what it is.
                                DiagHelper.LogMessage( DiagSeverity.FirstChance, "Failed to get RedirectorManager mapping for serial " + driveLocation.Serial );
                            }
                        }
                        else {
                            DiagHelper.LogMessage( DiagSeverity.FirstChance, "Failed to get backup index header for serial " + driveLocation.Serial );
                        }
                    }
                }

                // copy the array down to the right size.
                if( driveList.Count > 0 ) {
                    // Sorting uses the comparison defined by the drive info type.
                    driveList.Sort();
                    drives = new ZalmeliaSetSelectDriveInfo[driveList.Count];
                    driveList.CopyTo( drives );
                }
            }
            catch( Exception e ) {
                drives = null;
                DiagHelper.LogException( DiagSeverity.FirstChance, "Exception in DelGetDrives", e );
            }
            return drives;
        } // DelGetDrives

        /// <summary>
        /// Get directories from the BKIND database.
        /// </summary>
        /// <param name="serial">Serial number of the drive.</param>
        /// <param name="path">Path to the directory of interest.</param>
        /// <returns>Array of directories.</returns>
        [SuppressMessage( "Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters" )]
        [SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes" )]
        public override ZalmeliaSetSelectDirectoryInfo[] DelGetDirectories( string serial, string path, bool includeDeleted ) {
            // Null means no visible subfolders or a failure, and DelDirectoryContainsDirectories
            // depends on that.
            ZalmeliaSetSelectDirectoryInfo[] dirs = null;

            // An unknown serial throws KeyNotFoundException here, which is logged and gives null.
            try {
                // need to fixup the path since it uses the wrong drive letter.
                string fixedPath = string.Format( CultureInfo.InvariantCulture, "{0}{1}",
                    _serialToOriginal[serial], path.Substring( 1 ) );

                // Path.Substring(1) drops only the first character, the drive letter. For example
                // "E:\docs" with an original letter C becomes "C:\docs".
                List<ZalmeliaSetSelectDirectoryInfo> directories = new List<ZalmeliaSetSelectDirectoryInfo>(); ;
                string nameBuff = string.Empty;

                List<FolderRecord> dirList = UserSettings.Settings.BackupIndexManager
                    .GetBackupIndexForSerial( serial, _backupPartnerID, _indexType )
                    .GetFoldersInFolder( fixedPath, _idsToDisplay );

                // Folders holding only removed files are never shown. Folders holding only deleted
                // files are shown, marked deleted, only when includeDeleted is set.
                foreach( FolderRecord dirRec in dirList ) {
                    // skip any folder that only has removed files in it.
                    if( !dirRec.FolderIncludesOnlyRemovedFiles ) {

                        // only show the folder if they want it to be shown.
                        if( !dirRec.FolderIncludesOnlyDeleteFiles || includeDeleted ) {

                            // The trailing backslash is removed so that Path.Combine and the
                            // display name get a plain folder name.
                            nameBuff = MiscHelper.RemoveLastBackslash( dirRec.SubfolderName );
                            directories.Add( new ZalmeliaSetSelectDirectoryInfo(
                                Path.Combine( path, nameBuff ),
                                nameBuff,
                                MiscHelper.GetAdjustedLocalTime( dirRec.LastWriteTime ),
                                dirRec.FolderIncludesOnlyDeleteFiles, dirRec.FileSetList ) );
                        }
                    }
                }
                // An empty result returns null, not an empty array.
                if( directories.Count > 0 ) {
                    directories.Sort();
                    dirs = new ZalmeliaSetSelectDirectoryInfo[directories.Count];
                    directories.CopyTo( dirs );
                }
            }
            catch( Exception e ) {
                dirs = null;
                DiagHelper.LogException( DiagSeverity.FirstChance, "Exception in DelGetDirectories", e );
            }
            return dirs;
        } // DelGetDirectories

        /// <summary>
        /// Get files from the BKIND database.
        /// </summary>
        /// <param name="serial">Serial number of the drive.</param>
        /// <param name="path">Path to the directory of interest.</param>
        /// <returns>Array of files.</returns>
        [SuppressMessage( "Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters" )]
        [SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes" )]
        public override ZalmeliaSetSelectFileInfo[] DelGetFiles( string serial, string path, bool includeDeleted ) {
            // Null means no visible files or a failure, and DelDirectoryContainsFiles relies on
            // that.
            ZalmeliaSetSelectFileInfo[] files = null;

            try {
                // need to fixup the path since it uses the wrong drive letter.
                string fixedPath = string.Format( CultureInfo.InvariantCulture, "{0}{1}",
                    _serialToOriginal[serial], path.Substring( 1 ) );

                List<ZalmeliaSetSelectFileInfo> fileList = new List<ZalmeliaSetSelectFileInfo>();
                // Removed files are always excluded by the index query. Deleted files are excluded
                // only when includeDeleted is false.
                uint bkindFilter;

                // bad files are always filtered, since we assume we are looking at the
                // most recent backup.
                if( includeDeleted ) {
                    // skip only removed files.
                    bkindFilter = FileRecord.BkupAttributeRemoved;
                }
                else {
                    // skip removed and deleted files.
                    bkindFilter = FileRecord.BkupAttributeRemoved
                        | FileRecord.BkupAttributeDeleted;
                }

                // UInt32.MaxValue means no limit on how many records come back, so the total count
                // has no use here.
                uint totalCountUnused = 0;

                List<FileRecord> forFileList = UserSettings.Settings.BackupIndexManager
                    .GetBackupIndexForSerial( serial, _backupPartnerID, _indexType )
                    .GetFilesInFolder( fixedPath, UInt32.MaxValue, ref totalCountUnused, _idsToDisplay, bkindFilter );

                bool deleted = false;
                // we always keep versions here.
                ZalmeliaSetSelectFileInfo[] versions;

                // Each file marked unavailable costs an extra version query.
                foreach( FileRecord fileRec in forFileList ) {

                    deleted = false;

                    // maintain messy logic on file presence.  If the file is marked
                    // Unavailable, assume that we encountered an empty file somewhere.
                    // We will see if we have a version of the file that we can use.

                    if( ( fileRec.BkupAttributes & FileRecord.BkupAttributeUnavailable )
                        == FileRecord.BkupAttributeUnavailable ) {

                        // check the current backup.

                        versions = DelGetFileVersions( serial, Path.Combine( path, fileRec.SrcFilename ) );

                        // An unavailable file is kept only when at least one of its versions is
                        // available. Otherwise it is left out of the listing.
                        if( versions == null || versions.Length == 0 ) {

                            // don't include the file.
                            continue;
                        }
                    }

                    // if we are including deleted files, then we want to set the deleted
                    // flag so we can mark the file correctly in the listing.
                    if( ( fileRec.BkupAttributes & FileRecord.BkupAttributeDeleted )
                        == FileRecord.BkupAttributeDeleted ) {

                        // don't add deleted files if they're not wanted.
                        if( !includeDeleted ) {
                            // Repeats the deleted filter from the query, so the result is the same
                            // whatever the index filter did.
                            continue;
                        }

                        deleted = true;
                    }

                    // The returned path keeps the mapped drive letter the caller passed in, not
                    // the original letter from the index.
                    fileList.Add( new ZalmeliaSetSelectFileInfo( Path.Combine( path, fileRec.SrcFilename ),
                        fileRec.SrcFilename, FileTypeForExtension( Path.GetExtension( fileRec.SrcFilename ) ),
                        fileRec.OriginalFileSize, MiscHelper.GetAdjustedLocalTime( fileRec.LastWriteTime ),
                        fileRec.Version, deleted, fileRec.FileSetList, Array.ConvertAll( fileRec.BuddyList, b => (int)b ) ) );
                }

                if( fileList.Count > 0 ) {
                    fileList.Sort();
                    files = new ZalmeliaSetSelectFileInfo[fileList.Count];
                    fileList.CopyTo( files );
                }
            }
            catch( Exception e ) {
                files = null;
                DiagHelper.LogException( DiagSeverity.FirstChance, "Exception in DelGetFiles", e );
            }
            return files;
        } // DelGetFiles

        /// <summary>
        /// Get a list of versions for a file.
        /// </summary>
        /// <param name="serial">The serial for the drive the file is on.</param>
        /// <param name="path">The path to the file.</param>
        /// <returns>Array containing file information.</returns>
        [SuppressMessage( "Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters" )]
        [SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes" )]
        public override ZalmeliaSetSelectFileInfo[] DelGetFileVersions( string serial, string path ) {
            // Null means no available version or a failure.
            ZalmeliaSetSelectFileInfo[] versions = null;

            try {
                // need to fixup the path since it uses the wrong drive letter.
                string fixedPath = string.Format( CultureInfo.InvariantCulture, "{0}{1}",
                    _serialToOriginal[serial], path.Substring( 1 ) );

                List<ZalmeliaSetSelectFileInfo> versionList = new List<ZalmeliaSetSelectFileInfo>();

                List<FileRecord> forVersions = UserSettings.Settings.BackupIndexManager
                    .GetBackupIndexForSerial( serial, _backupPartnerID, _indexType )
                    .GetFileBackupVersions( Path.GetDirectoryName( fixedPath ),
                        Path.GetFileName( fixedPath ), Int32.MaxValue );

                bool deleted = false;
                // Counts every record, including unavailable ones. If the newest version is
                // unavailable, no entry matches it and nothing is marked most recent.
                uint highestVersion = 0;

                // Int32.MaxValue means no limit on how many versions are returned.
                foreach( FileRecord fileRec in forVersions ) {

                    if( fileRec.Version > highestVersion ) {
                        highestVersion = fileRec.Version;
                    }

                    // skip any versions that aren't available.

                    if( ( fileRec.BkupAttributes & FileRecord.BkupAttributeUnavailable )
                        != FileRecord.BkupAttributeUnavailable ) {

                        // set up the deleted attribute correctly.
                        deleted = false;
                        if( ( fileRec.BkupAttributes & FileRecord.BkupAttributeDeleted )
                            == FileRecord.BkupAttributeDeleted ) {
                            deleted = true;
                        }

                        // The directory comes from the caller's path, so each version carries the
                        // mapped drive letter.
                        versionList.Add( new ZalmeliaSetSelectFileInfo( Path.Combine( Path.GetDirectoryName( path ),
                            fileRec.SrcFilename ), fileRec.SrcFilename,
                            FileTypeForExtension( Path.GetExtension( fileRec.SrcFilename ) ),
                            fileRec.OriginalFileSize, MiscHelper.GetAdjustedLocalTime( fileRec.LastWriteTime ),
                            fileRec.Version, deleted, fileRec.FileSetList, Array.ConvertAll( fileRec.BuddyList, b => (int)b ) ) );
                    }
                }

                if( versionList.Count > 0 ) {

                    // mark the latest version.
                    foreach( ZalmeliaSetSelectFileInfo fileInfo in versionList ) {
                        // Only the first entry with the highest version number is marked, even if
                        // there are duplicates.
                        if( fileInfo.Version == highestVersion ) {
                            fileInfo.MostRecentVersion = true;
                            break;
                        }
                    }

                    // Sorting happens after marking, so the mark stays with the entry whichever
                    // order the sort produces.
                    versionList.Sort();
                    versions = new ZalmeliaSetSelectFileInfo[versionList.Count];
                    versionList.CopyTo( versions );
                }
            }
            catch( Exception e ) {
                versions = null;
                DiagHelper.LogException( DiagSeverity.FirstChance, "Exception in DelGetVersions", e );
            }
            return versions;
        } // DelGetFileVersions

        /// <summary>
        /// Determine if a directory contains files, according to the backup index.  Note that
        /// this method may yield unreliable results in the case where include deleted is true
        /// and the only files in the directory are marked deleted on the remote filesystem.
        /// </summary>
        public override bool DelDirectoryContainsFiles( string serial, string path, bool includeDeleted ) {
            // This runs the full file query, including version lookups for unavailable files, just
            // to test for any file.
            ZalmeliaSetSelectFileInfo[] files = DelGetFiles( serial, path, includeDeleted );
            if( files != null ) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determine if a directory contains subdirectories, according to the backup index.  Note
        /// that this method may yield unreliable results in the case where include deleted is
        /// true and the only directories in the directory are marked deleted on the remote
        /// filesystem.
        /// </summary>
        public override bool DelDirectoryContainsDirectories( string serial, string path, bool includeDeleted ) {
            // Runs the full folder query just to test for any subfolder; null means none or a
            // failure.
            ZalmeliaSetSelectDirectoryInfo[] dirs = DelGetDirectories( serial, path, includeDeleted );
            if( dirs != null ) {
                return true;
            }
            return false;
        }

        #endregion

    } // class DelegateFilesystemBKIND

} // namespace WelteLix
