// Stand-in for the Windows Service Control Manager, which this machine does not have. A service is a
// ServiceBase program run by mono-service; mono-service writes its process id into the lock file
// <temp>/<service name>.lock, which tells whether the service runs. Start runs mono-service on the service's
// exe; Stop sends it SIGTERM, which mono-service turns into the service's OnStop. mono-service tells nobody when
// OnStart has returned, so Start gives a service it launched a few seconds (StartSettleSeconds) before returning.
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;

namespace ServiceControlManager
{
    public static class ServiceManager
    {
        public static string GetLockFile(string serviceName)
        {
            return Path.Combine(Path.GetTempPath(), serviceName + ".lock");
        }

        private static int getProcessId(string serviceName)
        {
            try
            {
                int pid;
                if (Int32.TryParse(File.ReadAllText(GetLockFile(serviceName)).Trim(), out pid) && Directory.Exists("/proc/" + pid))
                    return pid;
            }
            catch (IOException)
            {
            }
            return 0;
        }

        public const int StartSettleSeconds = 3;

        public static ServiceControllerStatus GetStatus(string serviceName)
        {
            return getProcessId(serviceName) != 0 ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
        }

        private static string getInstallFile(string serviceName)
        {
            return Path.Combine(Path.GetTempPath(), serviceName + ".service");
        }

        /// <summary>
        /// Records the folder of the service's exe; Start then runs that exe.
        /// </summary>
        public static void Install(string serviceName, string exeFolder)
        {
            File.WriteAllText(getInstallFile(serviceName), exeFolder);
        }

        public static void Uninstall(string serviceName)
        {
            File.Delete(getInstallFile(serviceName));
        }

        /// <summary>
        /// Starts the service's exe under mono-service; the exe is the service name + ".exe" in the folder it was
        /// installed from, else in exeFolder.
        /// </summary>
        public static void Start(string serviceName, string exeFolder)
        {
            if (GetStatus(serviceName) != ServiceControllerStatus.Stopped)
                return;
            if (File.Exists(getInstallFile(serviceName)) && File.Exists(Path.Combine(File.ReadAllText(getInstallFile(serviceName)), serviceName + ".exe")))
                exeFolder = File.ReadAllText(getInstallFile(serviceName));
            // A lock file left by a service that died would stop mono-service from starting it again.
            File.Delete(GetLockFile(serviceName));
            string exe = Path.Combine(exeFolder, serviceName + ".exe");
            if (!File.Exists(exe))
                throw new InvalidOperationException("Service not installed: " + exe);
            ProcessStartInfo start = new ProcessStartInfo("mono-service",
                String.Format("-l:\"{0}\" -d:\"{1}\" -m:{2} \"{3}\"", GetLockFile(serviceName), exeFolder, serviceName, exe));
            start.UseShellExecute = false;
            Process.Start(start).WaitForExit();
            for (int i = 0; i < 100 && GetStatus(serviceName) == ServiceControllerStatus.Stopped; i++)
                System.Threading.Thread.Sleep(100);
            System.Threading.Thread.Sleep(StartSettleSeconds * 1000);
        }

        public static void Stop(string serviceName)
        {
            int pid = getProcessId(serviceName);
            if (pid != 0)
                Process.Start(new ProcessStartInfo("kill", "-TERM " + pid) { UseShellExecute = false }).WaitForExit();
        }
    }
}
