/*
 * Carries the result of an update check to event handlers. It is either a bare request to prompt
 * the user, or a found version with its required flag and download address. All properties are
 * read-only.
 */
namespace WelteLix {
    using System;

    public class UpdateCheckEventArgs : EventArgs {
        bool _promptUser;
        uint _major;
        uint _minor;
        bool _required;
        string _url;

        /// <summary>
        /// Only this constructor sets PromptUser, and it leaves the version at zero and Url null.
        /// </summary>
        public UpdateCheckEventArgs() {
            _promptUser = true;
        }

        /// <summary>
        /// PromptUser stays false here, which marks these arguments as a found update rather than a
        /// prompt request.
        /// </summary>
        public UpdateCheckEventArgs(uint major, uint minor, bool required,
                                    string url) {
            _major = major;
            _minor = minor;
            _required = required;
            _url = url;
        }

        public bool PromptUser { get { return _promptUser; } }
        public uint Major { get { return _major; } }
        public uint Minor { get { return _minor; } }
        public bool Required { get { return _required; } }
        public string Url { get { return _url; } }
    }
}
