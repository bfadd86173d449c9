/*
 * Abstract base for classes that supply browsing data to a ZalmeliaFilesystemControl. Subclasses
 * implement six lookups (drives, directories, files, file versions and two existence checks), and
 * the Delegates property wraps those overrides into a single ZalmeliaFilesystemDelegates value for
 * the control to call. The base also keeps a per-instance cache from lower-cased file extension to
 * display type, which FileTypeForExtension fills on demand while subclasses build file entries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using CyveNix;
using ElvaTor;

namespace WelteLix {
    public abstract class DelegateFilesystemBase {

        #region Constants

        /// <summary>
        /// This is only the starting capacity, so the dictionary still grows past 50 extensions.
        /// </summary>
        const int DefaultFileTypeTableCapacity = 50;

        #endregion

        #region Members

        /// <summary>
        /// Keys are lower-cased extensions with their leading dot, such as ".txt". Each instance
        /// has its own cache.
        /// </summary>
        private Dictionary<string, string> _fileTypeTable;

        #endregion

        /// <summary>
        /// Both implementations in this document return null rather than an empty array when
        /// nothing is found or a lookup fails. Their Contains checks rely on that null.
        /// </summary>
        public abstract ZalmeliaSetSelectDriveInfo[] DelGetDrives( bool includeDeleted );
        public abstract ZalmeliaSetSelectDirectoryInfo[] DelGetDirectories( string serial, string path, bool includeDeleted );
        public abstract ZalmeliaSetSelectFileInfo[] DelGetFiles( string serial, string path, bool includeDeleted );
        public abstract ZalmeliaSetSelectFileInfo[] DelGetFileVersions( string serial, string path );
        public abstract bool DelDirectoryContainsFiles( string serial, string path, bool includeDeleted );
        public abstract bool DelDirectoryContainsDirectories( string serial, string path, bool includeDeleted );

        /// <summary>
        /// Base constructor.
        /// </summary>
        protected DelegateFilesystemBase() {
            // create the file type cache.
            _fileTypeTable = new Dictionary<string, string>( DefaultFileTypeTableCapacity );
        }

        /// <summary>
        /// Get a struct of delegate methods to be provided to a ZalmeliaFilesystemControl
        /// instance.
        /// </summary>
        /// <returns>ZalmeliaFilesystemDelegates struct.</returns>
        public ZalmeliaFilesystemDelegates Delegates {
            // Each read builds a new struct whose delegates are bound to this instance. The
            // instance therefore stays reachable for as long as the control holds the struct.
            get {
                return new ZalmeliaFilesystemDelegates() {
                    getFiles = new ZalmeliaGetFiles( this.DelGetFiles ),
                    getDirectories = new ZalmeliaGetDirectories( this.DelGetDirectories ),
                    getDrives = new ZalmeliaGetDrives( this.DelGetDrives ),
                    getFileVersions = new ZalmeliaGetFileVersions( this.DelGetFileVersions ),
                    directoryContainsDirectories = new ZalmeliaDirectoryContainsDirectories( this.DelDirectoryContainsDirectories ),
                    directoryContainsFiles = new ZalmeliaDirectoryContainsFiles( this.DelDirectoryContainsFiles )
                };
            }
        }

        /// <summary>
        /// Determine the user-friendly file type string for a given extension.
        /// </summary>
        /// <param name="extension">Desired file type.</param>
        /// <returns>String containing user-friendly file type.</returns>
        [SuppressMessage( "Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters" )]
        [SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes" )]
        protected string FileTypeForExtension( string extension ) {
            string fileType = string.Empty;
            try {
                // Lower-casing lets ".TXT" and ".txt" share one cache entry. A null extension
                // throws here and falls through to the catch, which returns an empty string.
                string extensionLower = extension.ToLowerInvariant();
                if( _fileTypeTable.ContainsKey( extensionLower ) ) {
                    fileType = _fileTypeTable[extensionLower];
                }
                else {
                    // The helper is asked at most once per distinct extension. Later calls for the
                    // same extension are answered from the table.
                    fileType = CyveNix.MiscHelper.GetFiletypeForExtension( extensionLower );
                    _fileTypeTable.Add( extensionLower, fileType );
                }  
            }
            catch( Exception eFTFE ) {
                // never mind.
                fileType = string.Empty;
                // A failed lookup is not cached, so the next call for that extension tries the
                // helper again.
                DiagHelper.LogException( DiagSeverity.FirstChance, "FileTypeForExtension failed", eFTFE );
            }
            return fileType;
        }

    } // class DelegateFilesystemBase
} // namespace WelteLix
