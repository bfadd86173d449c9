/*
 * Compares each special folder's current location, as the shell reports it, with the path stored
 * in the backup index, and can report or repair the differences. The constructor resolves the
 * current path through GetZalmeliaSpecialFolderPath. That call uses GetPlatformSpecialFolderIndex
 * to map the enum value to either a CSIDL or a known-folder GUID. The constructor then searches
 * the index locations for a recorded path and keeps the serial of the location where it was found.
 * HasChanged and NeedsAddingToIndex are derived from those two paths. WriteCurrentLocationToIndex
 * uses the kept serial to remove the stale entry after writing the new one. All GetChangedMappings
 * and UpdateMappings overloads go through GetChangedMappingsAndUpdate, and failures are logged and
 * turned into empty results instead of being thrown to callers.
 */
using System;
using System.Collections.Generic;

namespace CyveNix {
    /// <summary>
    /// Compares where a special folder lives now (ActualPath) with the path last recorded in the
    /// backup index (ExpectedPath), and can write the current location back into the index.
    /// </summary>
    public class SpecialFolderMapping {
        /// <summary>
        /// Subtype passed to every read, write and delete of a folder entry; all three must use the
        /// same value or a written path would not be found or removed later.
        /// </summary>
        internal const uint RegistrySubtypeSpecialFolderPath = 0x0;

        /// <summary>
        /// Set once in the constructor; its uint value is the registry item id under the
        /// SpecialFolders key.
        /// </summary>
        private ZalmeliaSpecialFolder _folder;
        private String _expectedPath;
        private String _actualPath;
        /// <summary>
        /// Serial of the index location where the expected path was found; it stays empty when
        /// nothing was found, which disables the stale-entry delete in WriteCurrentLocationToIndex.
        /// </summary>
        private String _originalSerial;

        /// <summary>
        /// A partner id of -1 means "any partner": every known index location is searched.
        /// </summary>
        public SpecialFolderMapping(ZalmeliaSpecialFolder folder)
            : this(folder, -1, BackupIndexType.LocalIndex) {
        }

        /// <summary>
        /// The partner id both filters the locations and is passed unchanged to the registry read,
        /// so with -1 the read is also made with -1.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public SpecialFolderMapping(ZalmeliaSpecialFolder folder, int backupPartnerID, BackupIndexType indexType) {
            _folder = folder;
            // Both start empty rather than null because the properties and the write path call
            // Length on them without null checks.
            _expectedPath = String.Empty;
            _originalSerial = String.Empty;

            // An empty actual path means the folder could not be resolved; the index is then not
            // consulted and the mapping reports neither a change nor a need to add.
            _actualPath = GetZalmeliaSpecialFolderPath(_folder);

            // Because the lookup is skipped when the actual path is empty, the expected path is
            // then also empty, so HasChanged and NeedsAddingToIndex can never both be true.
            if (_actualPath.Length > 0) {
                try {
                    List<BackupIndexLocation> locations = UserSettings.Settings.BackupIndexManager.GetKnownLocations(indexType);
                    string expectedPath;
                    foreach (BackupIndexLocation location in locations) {
                        // The first location holding a non-empty recorded path wins; later
                        // locations are not checked. The serial of that location is kept so a
                        // later write can remove the stale entry.
                        if ((-1 == backupPartnerID) || (location.BackupPartnerId == backupPartnerID)) {
                            expectedPath = UserSettings.Settings.BackupIndexManager.GetIndexRegistryString(location.Serial, backupPartnerID, indexType, BackupIndexRegistryId.SpecialFolders, (uint)_folder, RegistrySubtypeSpecialFolderPath);
                            if (expectedPath.Length > 0) {
                                _expectedPath = expectedPath;
                                _originalSerial = location.Serial;
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex) {
                    // On failure the mapping behaves as if nothing were recorded, so
                    // NeedsAddingToIndex becomes true when the actual path is known.
                    _expectedPath = String.Empty;
                    ElvaTor.DiagHelper.LogException(ElvaTor.DiagSeverity.Error, "SpecialFolderMapping constructor failed to get an expected path for " + _folder.ToString(), ex);
                }
            }
        }

        /// <summary>
        /// Writes the new entry first, then deletes the old one. Example: a path recorded under
        /// serial A now resolves to a volume with serial B. If B has an index location, the path is
        /// written under B; if A still has one, the entry under A is deleted. If A and B are equal,
        /// the existing value is overwritten and nothing is deleted. An exception between the steps
        /// is only logged, so the new entry can exist while the old one remains.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public void WriteCurrentLocationToIndex(int backupPartnerId, BackupIndexType indexType) {
            try {
                if (_actualPath.Length > 0) {
                    // Serial of the volume that holds the current path; it decides both where the
                    // write goes and whether the old entry counts as stale.
                    string currentSerial = LCFManager.GetCurrentSerialForPath(_actualPath);
                    // The path is only written when the index already has a location for that
                    // serial; otherwise nothing is added for the new volume.
                    if (UserSettings.Settings.BackupIndexManager.HasLocationForSerial(currentSerial, backupPartnerId, indexType)) {
                        UserSettings.Settings.BackupIndexManager.SetIndexRegistryString(_actualPath, currentSerial, backupPartnerId, indexType, BackupIndexRegistryId.SpecialFolders, (uint)_folder, RegistrySubtypeSpecialFolderPath);
                    }

                    // delete the existing value, if any and if different to the current location
                    if ((_originalSerial.Length == 8) && (_originalSerial != currentSerial)) {
                        // The delete is also limited to serials that still have a location for
                        // this partner and index type, so no delete is attempted against a
                        // location the index no longer lists.
                        if (UserSettings.Settings.BackupIndexManager.HasLocationForSerial(_originalSerial, backupPartnerId, indexType)) {
                            UserSettings.Settings.BackupIndexManager.DeleteIndexRegistryItem(_originalSerial, backupPartnerId, indexType, BackupIndexRegistryId.SpecialFolders, (uint)_folder, RegistrySubtypeSpecialFolderPath);
                        }
                    }
                }
            }
            catch (Exception ex) {
                ElvaTor.DiagHelper.LogException(ElvaTor.DiagSeverity.Error, "Exception in WriteCurrentLocationToIndex", ex);
            }
        }

        /// <summary>
        /// True when the folder resolves to a path but no recorded path was found.
        /// </summary>
        public bool NeedsAddingToIndex {
            get {
                // Also true after the constructor's index lookup threw, since the expected path is
                // then reset to empty while the actual path is kept.
                if ((0 == _expectedPath.Length) && (_actualPath.Length > 0)) {
                    return true;
                }
                return false;
            }
        }

        public bool HasChanged {
			get {
                if (_expectedPath.Length > 0) {
					if (String.Compare(_expectedPath, _actualPath, StringComparison.InvariantCultureIgnoreCase) != 0) {
                        return true;
                    }
                }
                return false;
            }
        }

        public ZalmeliaSpecialFolder Folder {
            get {
                return _folder;
            }
        }

        public String ExpectedPath {
			get {
				return _expectedPath;
			}
		}

		public String ActualPath {
			get {
				return _actualPath;
			}
		}

        /// <summary>
        /// The serial of the location the expected path was read from, or empty when no path was
        /// found.
        /// </summary>
        public String ExpectedSerial {
            get {
                return _originalSerial;
            }
        }

        /// <summary>
        /// Read-only check over every index location for any partner in the local index; nothing is
        /// written.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
		public static List<SpecialFolderMapping> GetChangedMappings() {
            return GetChangedMappingsAndUpdate(false, -1, BackupIndexType.LocalIndex);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        public static List<SpecialFolderMapping> GetChangedMappings(int backupPartnerId, BackupIndexType indexType) {
            return GetChangedMappingsAndUpdate(false, backupPartnerId, indexType);
        }

        /// <summary>
        /// Writes the current location for folders that changed or were missing. The returned list
        /// holds only the changed ones as they were before the write, so folders that were just
        /// added do not appear in it.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        public static List<SpecialFolderMapping> UpdateMappings() {
            return GetChangedMappingsAndUpdate(true, -1, BackupIndexType.LocalIndex);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        public static List<SpecialFolderMapping> UpdateMappings(int backupPartnerId, BackupIndexType indexType) {
            return GetChangedMappingsAndUpdate(true, backupPartnerId, indexType);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static string GetZalmeliaSpecialFolderPath(ZalmeliaSpecialFolder folder) {
            string ret = String.Empty;

            try {
                CSIDL csidl;
                Guid knownFolderId;
                GetPlatformSpecialFolderIndex(folder, out csidl, out knownFolderId);
                // An empty GUID selects the older CSIDL lookup; otherwise the known-folder API is
                // used.
                if (knownFolderId == Guid.Empty) {
                    ret = Win32Helper.GetSpecialFolderPath(csidl);
                }
                else {
                    ret = Win32Helper.GetKnownFolderPath(knownFolderId);
                }
            }
            catch (Exception ex) {
                ret = String.Empty;
                ElvaTor.DiagHelper.LogException(ElvaTor.DiagSeverity.Error, "GetZalmeliaSpecialFolderPath failed for " + folder.ToString(), ex);
            }

            return ret;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public static string GetZalmeliaSpecialFolderDisplayName(ZalmeliaSpecialFolder folder) {
			string ret = String.Empty;

			try {
                CSIDL csidl;
                Guid knownFolderId;
                GetPlatformSpecialFolderIndex(folder, out csidl, out knownFolderId);
                if (knownFolderId == Guid.Empty) {
                    ret = Win32Helper.GetSpecialFolderDisplayName(csidl);
                }
                else {
                    ret = Win32Helper.GetKnownFolderDisplayName(knownFolderId);
                }
			}
			catch (Exception ex) {
				ret = String.Empty;
				ElvaTor.DiagHelper.LogException(ElvaTor.DiagSeverity.Error, "GetZalmeliaSpecialFolderDisplayName failed for " + folder.ToString(), ex);
			}

			return ret;
		}

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public static System.Drawing.Icon GetZalmeliaSpecialFolderIcon(ZalmeliaSpecialFolder folder) {
			 System.Drawing.Icon ret = null;

			try {
                CSIDL csidl;
                Guid knownFolderId;
                GetPlatformSpecialFolderIndex(folder, out csidl, out knownFolderId);
                if (knownFolderId == Guid.Empty) {
                    ret = Win32Helper.GetSmallSpecialFolderIcon(csidl);
                }
                else {
                    ret = Win32Helper.GetSmallKnownFolderIcon(knownFolderId);
                }
            }
			catch (Exception ex) {
				ret = null;
                ElvaTor.DiagHelper.LogException(ElvaTor.DiagSeverity.Error, "GetZalmeliaSpecialFolderIcon failed for " + folder.ToString(), ex);
			}

            return ret;
        }

        /// <summary>
        /// One exception outside the per-mapping handlers ends the loop, and the list collected so
        /// far is returned. The constructor and WriteCurrentLocationToIndex catch their own errors,
        /// so those do not stop the loop.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Wintellect.PerformanceRules", "Wintellect1000:AvoidBoxingAndUnboxingInLoops")]
        private static List<SpecialFolderMapping> GetChangedMappingsAndUpdate(bool doUpdate, int backupPartnerId, BackupIndexType indexType) {
            List<SpecialFolderMapping> changedMappings = new List<SpecialFolderMapping>();

            try {
                // Builds one mapping per enum value. Any value that GetPlatformSpecialFolderIndex
                // does not handle resolves to an empty path, so it is never reported or written.
                foreach (uint i in Enum.GetValues(typeof(ZalmeliaSpecialFolder))) {
                    // A new mapping per value means the index is read again for each folder, with
                    // the same partner and index type that any later write uses.
                    SpecialFolderMapping item = new SpecialFolderMapping((ZalmeliaSpecialFolder)i, backupPartnerId, indexType);
                    if (item.HasChanged) {
                        changedMappings.Add(item);
                    }
                    // The change test comes before the write, so the returned list reflects the
                    // state before the update.
                    if (doUpdate) {
                        // Folders missing from the index are written here although they were not
                        // added to the returned list.
                        if (item.HasChanged || item.NeedsAddingToIndex) {
                            item.WriteCurrentLocationToIndex(backupPartnerId, indexType);
                        }
                    }
                }
            }
            catch (Exception ex) {
                ElvaTor.DiagHelper.LogException(ElvaTor.DiagSeverity.Error, "Exception in GetChangedMappingsAndUpdate", ex);
            }

			return changedMappings;
		}

        /// <summary>
        /// Each handled case sets exactly one output. CSIDL values go with an empty GUID, while
        /// known-folder cases leave the CSIDL at its default and set the GUID. Callers test only
        /// the GUID to choose the API, so a case that set neither would make them look up the CSIDL
        /// default. CSF_PROFILE and CSF_FOLDERID_Profile are separate enum values resolved through
        /// the two different APIs.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        private static void GetPlatformSpecialFolderIndex(ZalmeliaSpecialFolder folder, out CSIDL csidl, out Guid knownFolderId) {
            // Defaults are overwritten by every handled case; the default branch throws, so these
            // values are never used for an unhandled folder.
            csidl = CSIDL.CSIDL_WINDOWS;
            knownFolderId = Guid.Empty;

            switch (folder) {
                case ZalmeliaSpecialFolder.CSF_DESKTOPDIRECTORY:
                    csidl = CSIDL.CSIDL_DESKTOPDIRECTORY;
                    break;

                case ZalmeliaSpecialFolder.CSF_FAVORITES:
                    csidl = CSIDL.CSIDL_FAVORITES;
                    break;

                case ZalmeliaSpecialFolder.CSF_PROFILE:
                    csidl = CSIDL.CSIDL_PROFILE;
                    break;

                case ZalmeliaSpecialFolder.CSF_PERSONAL:
                    csidl = CSIDL.CSIDL_PERSONAL;
                    break;

                case ZalmeliaSpecialFolder.CSF_MYMUSIC:
                    csidl = CSIDL.CSIDL_MYMUSIC;
                    break;

                case ZalmeliaSpecialFolder.CSF_MYPICTURES:
                    csidl = CSIDL.CSIDL_MYPICTURES;
                    break;

                case ZalmeliaSpecialFolder.CSF_MYVIDEO:
                    csidl = CSIDL.CSIDL_MYVIDEO;
                    break;

                case ZalmeliaSpecialFolder.CSF_FOLDERID_Profile:
                    knownFolderId = KNOWNFOLDERIDS.FOLDERID_Profile;
                    break;

                case ZalmeliaSpecialFolder.CSF_FOLDERID_Downloads:
                    knownFolderId = KNOWNFOLDERIDS.FOLDERID_Downloads;
                    break;

                case ZalmeliaSpecialFolder.CSF_FOLDERID_Contacts:
                    knownFolderId = KNOWNFOLDERIDS.FOLDERID_Contacts;
                    break;

                case ZalmeliaSpecialFolder.CSF_FOLDERID_SavedGames:
                    knownFolderId = KNOWNFOLDERIDS.FOLDERID_SavedGames;
                    break;

                case ZalmeliaSpecialFolder.CSF_FOLDERID_RecordedTV:
                    knownFolderId = KNOWNFOLDERIDS.FOLDERID_RecordedTV;
                    break;

                default:
                    // The three public lookup helpers catch this and return an empty path, an
                    // empty name or a null icon, so unhandled values drop out of mapping silently
                    // apart from the logged error.
                    throw new InvalidOperationException(folder.ToString() + " was not handled by GetPlatformSpecialFolderIndex");

            }
        }
    }
}
