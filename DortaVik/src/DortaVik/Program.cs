using System.ServiceProcess;

namespace DortaVik
{
    static class Program
    {
        /// <summary>
        /// The service's entry point: hands the service to the service control manager (mono-service here).
        /// </summary>
        static void Main()
        {
            ServiceBase.Run(new DortaVikWinService());
        }
    }
}
