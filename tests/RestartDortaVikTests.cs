using System;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using ElvaTor;
using Xunit;

namespace Zalmelia.Tests
{
    /// <summary>
    /// The restart program's form, as RestartDortaVik.exe runs it, against the service run by mono-service.
    /// </summary>
    public class RestartDortaVikTests
    {
        private static void runForm(bool exitAfterStop, bool norun)
        {
            using (WelteLix.RestartDortaVik form = new WelteLix.RestartDortaVik(true, exitAfterStop, norun))
            {
                form.Show();
                DateTime end = DateTime.UtcNow.AddSeconds(60);
                while (form.Visible && DateTime.UtcNow < end)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
                Assert.False(form.Visible);
            }
        }

        [Fact]
        public void RestartsTheServiceOrOnlyStopsIt()
        {
            Assert.True(ServiceCtrl.StartZalmeliaService(20000, 1));
            runForm(false, false);
            Assert.Equal(ServiceControllerStatus.Running, ServiceCtrl.GetDortaVikStatus());
            runForm(false, true);
            Assert.Equal(ServiceControllerStatus.Stopped, ServiceCtrl.GetDortaVikStatus());
        }
    }
}
