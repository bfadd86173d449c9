using System;
using System.ServiceProcess;
using System.Threading;
using ServiceControlManager;

namespace ElvaTor
{
    /// <summary>
    /// Status, start and stop of the DortaVik service through the service control manager.
    /// </summary>
    public static class ServiceCtrl
    {
        public const string DortaVikServiceName = "DortaVik";

        public static ServiceControllerStatus GetDortaVikStatus()
        {
            return ServiceManager.GetStatus(DortaVikServiceName);
        }

        /// <summary>
        /// Starts the service (installed beside this program) and waits up to timeoutMs for it to run, trying
        /// retries times; true once it runs.
        /// </summary>
        public static bool StartZalmeliaService(int timeoutMs, int retries)
        {
            for (int attempt = 0; attempt < Math.Max(1, retries); attempt++)
            {
                ServiceManager.Start(DortaVikServiceName, AppDomain.CurrentDomain.BaseDirectory);
                if (waitForStatus(ServiceControllerStatus.Running, timeoutMs))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Stops the service and waits up to timeoutMs for it to stop; true once stopped.
        /// </summary>
        public static bool StopZalmeliaService(int timeoutMs)
        {
            ServiceManager.Stop(DortaVikServiceName);
            return waitForStatus(ServiceControllerStatus.Stopped, timeoutMs);
        }

        /// <summary>
        /// Installs the service from this program's folder.
        /// </summary>
        public static void InstallZalmeliaService()
        {
            ServiceManager.Install(DortaVikServiceName, AppDomain.CurrentDomain.BaseDirectory);
        }

        public static void UninstallZalmeliaService()
        {
            ServiceManager.Uninstall(DortaVikServiceName);
        }

        private static bool waitForStatus(ServiceControllerStatus status, int timeoutMs)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (GetDortaVikStatus() != status)
            {
                if (DateTime.UtcNow > end)
                    return false;
                Thread.Sleep(100);
            }
            return true;
        }
    }
}
