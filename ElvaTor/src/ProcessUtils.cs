using System.Runtime.ConstrainedExecution;
using System.Runtime.Remoting;
using System.Security;
using System.Security.Permissions;
using System.Configuration.Install;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows.Forms;
using System.ServiceProcess;


namespace ElvaTor
{
    /// <summary>
    /// Holds no members at present.
    /// </summary>
    public class ProcessUtils
    {
        public ProcessUtils()
        {

        }
    }
}
