/*
 * Holds one restorable entry for display and selection: ids, type, name, description, selection
 * state, size, serial, version, paths and an icon. Most properties are plain get/set wrappers.
 * SmallIcon is the exception: when no bitmap was passed to the constructor, the first read calls
 * GetBestIcon, which picks a small icon from the entry's type and caches it. Size starts at -1 and
 * stays there until a caller assigns a real value.
 */
using System;
using System.IO;
using System.Resources;
using System.Runtime.CompilerServices;

namespace CyveNix {
    public class RestoreItem {
        private uint _id;
        private uint _uniqueId;
        private RestoreItemType _type;
        /// <summary>
        /// May be null from the constructor; SmallIcon fills it on first read and keeps it.
        /// </summary>
        private System.Drawing.Bitmap _smallIcon;
        private string _name;
        private string _description;
        private bool _selected;
        private Int64 _size;
        private string _serial;
        private string _filePath;
        private uint _version;
        private string _folderPath;
        private LocalCtrl.LocalCtrlFile _folderLcf;

        public RestoreItem(uint id, uint uniqueId, RestoreItemType type, System.Drawing.Bitmap smallIcon, string name, string description, bool selected) {
            _id = id;
            _uniqueId = uniqueId;
            _type = type;
            _smallIcon = smallIcon;
            _name = name;
            _description = description;
            _selected = selected;
            // Marks the size as not yet set; -1 is kept apart from a real size of zero.
            _size = -1;
        }

        public uint Id {
            get {
                return _id;
            }
        }

        public uint UniqueId {
            get {
                return _uniqueId;
            }
        }

        public RestoreItemType Type {
            get {
                return _type;
            }
        }

        public System.Drawing.Bitmap SmallIcon {
            get {
                // The icon is built once, on first read, and cached in _smallIcon, so later reads
                // return the same bitmap without calling GetBestIcon again.
                if (null == _smallIcon) {
                    GetBestIcon();
                }

                return _smallIcon;
            }
        }

        public string Name {
            get {
                return _name;
            }
            set {
                _name = value;
            }
        }

        public string Description {
            get {
                return _description;
            }
            set {
                _description = value;
            }
        }

        public bool Selected {
            get {
                return _selected;
            }
            set {
                _selected = value;
            }
        }

        public Int64 Size {
            get {
                return _size;
            }
            set {
                _size = value;
            }
        }

        public string Serial {
            get {
                return _serial;
            }
            set {
                _serial = value;
            }
        }

        public string FilePath {
            get {
                return _filePath;
            }
            set {
                _filePath = value;
            }
        }

        public uint Version {
            get {
                return _version;
            }
            set {
                _version = value;
            }
        }

        public string FolderPath {
            get {
                return _folderPath;
            }
            set {
                _folderPath = value;
            }
        }

        public LocalCtrl.LocalCtrlFile FolderLcf {
            get {
                return _folderLcf;
            }
            set {
                _folderLcf = value;
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void GetBestIcon() {
            System.Drawing.Icon icon = null;

            try {
                // Any type other than the four listed leaves icon null, so it gets the fallback
                // icon below.
                switch (_type) {
                    case RestoreItemType.NormalFile:
                    case RestoreItemType.DeletedFile:
                        // Only the extension is passed, so the icon is chosen by file kind, not by
                        // the file itself; for example "C:\docs\report.txt" gives ".txt".
                        icon = Win32Helper.GetSmallIcon(System.IO.Path.GetExtension(_filePath));
                        break;

                    case RestoreItemType.NormalFolder:
                    case RestoreItemType.DeletedFolder:
                        // Every folder entry gets the same icon, looked up from the system
                        // directory's path.
                        icon = Win32Helper.GetSmallFolderIcon(Environment.GetFolderPath(Environment.SpecialFolder.System));
                        break;

                }
            }
            catch (System.Exception ex) {
                // Failures are logged and swallowed so the SmallIcon getter does not throw; the
                // fallback below covers the null.
                ElvaTor.DiagHelper.LogException(ElvaTor.DiagSeverity.Error, "GetBestIcon failed", ex);
                icon = null;
            }

            // Falls back to the system Information icon, so _smallIcon is set on every path
            // through this method.
            if (icon == null) {
                _smallIcon = System.Drawing.SystemIcons.Information.ToBitmap();
            }
            else {
                _smallIcon = icon.ToBitmap();
            }
        }
    }
}
