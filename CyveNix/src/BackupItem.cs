/*
 * BackupItem represents one entry in a backup selection, which is one of three kinds: a single
 * file, a folder with its LocalCtrlFile, or a list of file-type entries with the volume serials
 * they apply to. The constructor creates storage only for its own kind, so the getters for the
 * other kinds find a null field and throw InvalidOperationException. Paths are attached afterwards
 * through SetFilePath or SetFolderLcf, which also look up the volume serial through LCFManager;
 * Serial throws until one of them has run. Icon, description and file size are worked out lazily
 * on first read and then cached, and failures are logged through DiagHelper and replaced by
 * fallback values.
 */
using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using CyveNix.Properties;
using ElvaTor;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using LocalCtrl;

namespace CyveNix
{
    public class BackupItem
    {
        /// <summary>
        /// Besides identifying the item, the id is cast to BackupItemId in GetBestIcon to pick a
        /// folder icon, and a Folder item passes it to its initial LocalCtrlFile.
        /// </summary>
        private uint _id;
        private BackupItemType _type;

        private Icon _smallIcon;
        private string _name;
        private string _description;

        private bool _selected;

        /// <summary>
        /// Stays null until SetFilePath or SetFolderLcf derives it from a path.
        /// </summary>
        private string _serial;
        private string _filePath;
        private string _folderPath;
        private LocalCtrlFile _folderLcf;

        /// <summary>
        /// Allocated only for TypeList items, together with _volumeSerialList, whose entries are
        /// serials later turned into drive letters.
        /// </summary>
        private StringCollection _typeList;
        private StringCollection _volumeSerialList;

        /// <summary>
        /// Only File items ever compute it; other types keep -1 unless a caller sets Size.
        /// </summary>
        private long _size; // -1 means "need to compute"

        public BackupItem(uint id, BackupItemType type, Icon smallIcon, string name, string description, bool selected)
        {
            _id = id;
            _type = type;
            _smallIcon = smallIcon;
            _name = name;
            _description = description;
            _selected = selected;
            _size = -1;

            // Fields for other kinds stay null, which is what makes their getters throw; File
            // starts with an empty path rather than null, so FilePath reads "" before SetFilePath
            // is called.
            switch (_type)
            {
                case BackupItemType.File:
                    _filePath = string.Empty;
                    break;

                case BackupItemType.Folder:
                    // A placeholder keyed by the id; SetFolderLcf replaces it.
                    _folderLcf = new LocalCtrlFile(id);
                    break;

                case BackupItemType.TypeList:
                    _typeList = new StringCollection();
                    _volumeSerialList = new StringCollection();
                    break;
            }
        }

        /// <summary>
        /// Nothing checks the item type here, and the serial reflects the path at the time of the
        /// call, so a changed path needs another call.
        /// </summary>
        public void SetFolderLcf(string path, LocalCtrlFile lcf)
        {
            _folderPath = path;
            _folderLcf = lcf;
            _serial = LCFManager.GetCurrentSerialForPath(path);
        }

        public void SetFilePath(string path)
        {
            _filePath = path;
            _serial = LCFManager.GetCurrentSerialForPath(path);
        }

        /// <summary>
        /// Unlike the lazy getters, which compute only while the field is null, this recomputes
        /// both values every time, so call it after editing TypeList or VolumeSerialList.
        /// </summary>
        public void UpdateTypeListIconAndDescription()
        {
            GetBestDescription();
            GetBestIcon();
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Wintellect.PerformanceRules", "Wintellect1000:AvoidBoxingAndUnboxingInLoops")]
        public string GetDriveListDisplayString()
        {
            // No default branch in the switch, so an unlisted type returns this empty string.
            string s = String.Empty;
            try
            {
                switch (_type)
                {
                    case BackupItemType.File:
                        // Takes the first two characters, e.g. "C:\Users\x.doc" gives "C:"; a path
                        // shorter than two characters throws, which the catch below turns into an
                        // empty string. A path rooted at '/' gives its drive, "/".
                        s = _filePath[0] == '/' ? "/" : _filePath.Substring(0, 2);
                        break;

                    case BackupItemType.Folder:
                        // Before SetFolderLcf the folder path is null, so indexing it throws and
                        // the catch returns an empty string.
                        s = _folderPath[0] == '/' ? "/" : _folderPath.Substring(0, 2);
                        break;

                    case BackupItemType.TypeList:
                        // join the volume-letters in the StringCollection together with separators
                        StringBuilder sb = new StringBuilder();
                        // Example: two serials that resolve to C and D give "C:, D:"; an empty
                        // list gives "".
                        for (int n = 0; n < _volumeSerialList.Count; n++)
                        {
                            sb.Append(string.Format(CultureInfo.InvariantCulture, "{0}:", Win32Helper.GetLetterForSerial(_volumeSerialList[n])));
                            // The separator goes after every entry except the last.
                            if (n < _volumeSerialList.Count - 1)
                            {
                                sb.Append(", ");
                            }
                        }
                        s = sb.ToString();
                        break;
                }
            }
            catch (Exception exc)
            {
                s = String.Empty;
                DiagHelper.LogException(DiagSeverity.Error, "GetDriveListDisplayString failed", exc);
            }

            return s;
        }

        public uint Id
        {
            get { return _id; }
        }

        public BackupItemType Type
        {
            get { return _type; }
        }

        public Icon SmallIcon
        {
            get
            {
                // GetBestIcon always leaves a non-null icon, so this lookup happens only on the
                // first read.
                if (_smallIcon == null)
                {
                    this.GetBestIcon();
                }
                return _smallIcon;
            }
        }

        public string Name
        {
            get
            {
                // A null name is replaced by an empty string and stored, so later reads skip this
                // step.
                if (_name == null)
                {
                    _name = String.Empty;
                }
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public string Description
        {
            get
            {
                // GetBestDescription falls back to the name; if the name is also null the
                // description stays null and is looked up again on the next read.
                if (_description == null)
                {
                    this.GetBestDescription();
                }
                return _description;
            }
            set
            {
                _description = value;
            }
        }

        public bool Selected
        {

            get { return _selected; }
            set { _selected = value; }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public string Serial
        {
            get
            {
                // Null until SetFilePath or SetFolderLcf has run, whatever the item type.
                if (_serial == null)
                {
                    throw new InvalidOperationException("Serial Property has not been set - Call SetFilePath or SetFolderLcf first");
                }
                return _serial;
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public string FilePath
        {
            get
            {
                // A File item already holds an empty string from the constructor, so this throws
                // only for other kinds that never had SetFilePath called.
                if (_filePath == null)
                {
                    throw new InvalidOperationException("FilePath Property is invalid for the current BackupItemType");
                }
                return _filePath;
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public string FolderPath
        {
            get
            {
                // Throws for Folder items too until SetFolderLcf has set the path.
                if (_folderPath == null)
                {
                    throw new InvalidOperationException("FolderPath Property is invalid for the current BackupItemType");
                }
                return _folderPath;
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public LocalCtrlFile FolderLcf
        {
            get
            {
                // Folder items get a LocalCtrlFile in the constructor, so this throws only for the
                // other kinds.
                if (_folderLcf == null)
                {
                    throw new InvalidOperationException("FolderLcf Property is invalid for the current BackupItemType");
                }
                return _folderLcf;
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public StringCollection TypeList
        {
            get
            {
                if (_typeList == null)
                {
                    throw new InvalidOperationException("TypeList Property is invalid for the current BackupItemType");
                }
                return _typeList;
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public StringCollection VolumeSerialList
        {
            get
            {
                if (_volumeSerialList == null)
                {
                    throw new InvalidOperationException("VolumeSerialList Property is invalid for the current BackupItemType");
                }
                return _volumeSerialList;
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public long Size
        {
            get
            {
                // Once a size is cached it is not refreshed even if the file changes; setting Size
                // to -1 forces another read from disk.
                if (_size == -1 && _type == BackupItemType.File)
                {
                    try
                    {
                        if (File.Exists(_filePath))
                        {
                            FileInfo fi = new FileInfo(_filePath);
                            _size = fi.Length;
                        }
                        else
                        {
                            // A missing file leaves the size at -1, so each later read checks the
                            // disk again and logs again.
                            DiagHelper.LogMessage(DiagSeverity.Error, string.Format(CultureInfo.InvariantCulture, "BackupItem Size failed for {0} (file does not exist)", _filePath));
                        }
                    }
                    catch (Exception exc)
                    {
                        // Reset so the next read retries instead of caching a partial result.
                        _size = -1;
                        DiagHelper.LogException(DiagSeverity.Error, string.Format(CultureInfo.InvariantCulture, "BackupItem Size failed for {0}", _filePath), exc);
                    }
                }
                return _size;
            }
            set
            {
                _size = value;
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        void GetBestIcon()
        {
            // Stays null if nothing below finds an icon, which triggers the fallback at the end.
            Icon smallIcon = null;
            try
            {
                switch (_type)
                {
                    case BackupItemType.File:
                        smallIcon = Win32Helper.GetSmallIcon(_filePath);
                        break;

                    case BackupItemType.Folder:
                        // The id decides which shell icon is used; Contacts and SavedGames are
                        // looked up by known-folder id, the others by CSIDL.
                        switch ((BackupItemId)_id)
                        {
                            case BackupItemId.Contacts:
                                smallIcon = Win32Helper.GetSmallKnownFolderIcon(KNOWNFOLDERIDS.FOLDERID_Contacts);
                                break;

                            case BackupItemId.Desktop:
                                smallIcon = Win32Helper.GetSmallSpecialFolderIcon(CSIDL.CSIDL_DESKTOP);
                                break;

                            case BackupItemId.Favorites:
                                smallIcon = Win32Helper.GetSmallSpecialFolderIcon(CSIDL.CSIDL_FAVORITES);
                                break;

                            case BackupItemId.MyDocuments:
                                smallIcon = Win32Helper.GetSmallSpecialFolderIcon(CSIDL.CSIDL_PERSONAL);
                                break;

                            case BackupItemId.MyMusic:
                                smallIcon = Win32Helper.GetSmallSpecialFolderIcon(CSIDL.CSIDL_MYMUSIC);
                                break;

                            case BackupItemId.MyPictures:
                                smallIcon = Win32Helper.GetSmallSpecialFolderIcon(CSIDL.CSIDL_MYPICTURES);
                                break;

                            case BackupItemId.MyVideos:
                                smallIcon = Win32Helper.GetSmallSpecialFolderIcon(CSIDL.CSIDL_MYVIDEO);
                                break;

                            case BackupItemId.SavedGames:
                                smallIcon = Win32Helper.GetSmallKnownFolderIcon(KNOWNFOLDERIDS.FOLDERID_SavedGames);
                                break;

                            default:
                                // Any other id gets the icon shown for the Windows system
                                // directory.
                                smallIcon = Win32Helper.GetSmallFolderIcon(Environment.GetFolderPath(Environment.SpecialFolder.System));
                                break;
                        }
                        break;

                    case BackupItemType.TypeList:
                        // find the first item in the list that has an associated icon (we never know if
                        // a user has ever associated a specific file extension with a program...)
                        foreach (string extension in _typeList)
                        {
                            // Path.GetExtension takes the extension from the entry, for example
                            // ".doc" from "*.doc"; an empty file type means no program is
                            // registered and the next entry is tried.
                            if (MiscHelper.GetFiletypeForExtension(Path.GetExtension(extension)).Length > 0)
                            {
                                // get the icon for the first file-extension that belongs to this sampling
                                smallIcon = Win32Helper.GetSmallIcon(extension);
                                break;
                            }
                        }
                        // this thing's got to have an icon somehow...
                        if (smallIcon == null)
                        {
                            // Also covers an empty list, where the loop runs zero times.
                            smallIcon = Win32Helper.GetSmallIcon(".txt");
                        }
                        break;
                }
            }
            catch (Exception exc)
            {
                smallIcon = null;
                DiagHelper.LogException(DiagSeverity.Error, "GetBestIcon failed", exc);
            }

            // After this method _smallIcon is never null, even when an exception was logged above.
            if (smallIcon == null)
            {
                _smallIcon = SystemIcons.Information;
            }
            else
            {
                _smallIcon = smallIcon;
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        void GetBestDescription()
        {
            // Null means "no better text found" and makes the name the description.
            string s = null;
            try
            {
                switch (_type)
                {
                    case BackupItemType.File:
                        // A File item holds an empty string before SetFilePath, not null, so its
                        // description becomes "" rather than the name.
                        s = _filePath;
                        break;

                    case BackupItemType.Folder:
                        // Before SetFolderLcf the folder path is null, so the name is used
                        // instead.
                        s = _folderPath;
                        break;

                    case BackupItemType.TypeList:
                        // Example: entries "*.doc" and "*.txt" give BITypesStart, a space, "*.doc;
                        // *.txt", a space, then BITypesFiles, with both outer texts taken from
                        // resources.
                        if (_typeList.Count > 0)
                        {
                            StringBuilder sb = new StringBuilder();
                            sb.Append(Resources.BITypesStart + " ");
                            for (int n = 0; n < _typeList.Count; n++)
                            {
                                sb.Append(_typeList[n]);
                                if (n < _typeList.Count - 1)
                                {
                                    sb.Append("; ");
                                }
                            }
                            sb.Append(" " + Resources.BITypesFiles);
                            s = sb.ToString();
                        }
                        else
                        {
                            // An empty list gets the resource text instead of a list of types.
                            s = Resources.BIEditDescription;
                        }
                        break;
                }
            }
            catch (Exception exc)
            {
                // Clears any partial text so the name is used after a failure.
                s = null;
                DiagHelper.LogException(DiagSeverity.Error, "GetBestDescription failed", exc);
            }
            if (s == null)
            {
                _description = _name;
            }
            else
            {
                _description = s;
            }
        }

    }
}
