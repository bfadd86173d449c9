/*
 * Provides one shared, lazily created DortaVikConnection for the process. The first read creates
 * it, connects it as a client and turns off system drive-not-ready errors. It also hooks AppDomain
 * unload, where the connection is disconnected, disposed and cleared.
 */
using System;
using System.Runtime.CompilerServices;

using PelteRel;

namespace CyveNix {
    [NCoverIgnore]
    static class StaticDortaVikConnection {
        private static DortaVikConnection _dortaVikConnection;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public static DortaVikConnection DortaVikConnection {
            get {
                // Creation happens only on the first read; later reads return the cached instance.
                if (_dortaVikConnection == null) {
                    _dortaVikConnection = new DortaVikConnection(true);
                    _dortaVikConnection.ConnectClient("DortaVikClient");
                    Win32Helper.DisableSystemDriveNotReadyErrors();
                    AppDomain.CurrentDomain.DomainUnload += new EventHandler(CurrentDomain_DomainUnload);
                }
                return _dortaVikConnection;
            }
        }

        static void CurrentDomain_DomainUnload(object sender, EventArgs e) {
            if (_dortaVikConnection != null) {
                _dortaVikConnection.Disconnect();
                _dortaVikConnection.Dispose();
                // Clearing the field after disposal means a later read builds a new connection
                // instead of returning the disposed one.
                _dortaVikConnection = null;
            }
        }
    }
}
