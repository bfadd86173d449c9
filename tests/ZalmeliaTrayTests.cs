using System;
using System.IO;
using System.Windows.Forms;
using CyveNix;
using WelteLix;
using Xunit;
using Zalmelia;
using ZalmeliaControls;

namespace Zalmelia.Tests
{
    /// <summary>
    /// The GUI's tray as ZalmeliaStartup runs it, for a new user (the Configuration Assistant opens at once).
    /// </summary>
    [Collection("Test collection for Zalmelia.Tests.CyveNixTests")]
    public class ZalmeliaTrayTests : IDisposable
    {
        private readonly string m_Data = Path.Combine(Path.GetTempPath(), "zt_tray_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            CyveNixTests.FreeSettingsAndDelete(m_Data);
        }

        // /uninstall asks a running copy to close (CloseMessageReceived): with the assistant open, the program ends.
        [Fact]
        public void CloseRequestEndsTheProgramWithTheAssistantOpen()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", m_Data);
            Environment.SetEnvironmentVariable("ZALMELIA_SKYPE_DIR", Path.Combine(m_Data, "skype"));
            UserSettings.FreeSettings();
            UserSettings.GetSettings();
            bool assistantShown = false, ended = false;
            ZalmeliaControl control = new ZalmeliaControl();
            using (ZalmeliaTray tray = new ZalmeliaTray(control))
            {
                control.StartZalmelia();
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
                timer.Interval = 3000;
                timer.Tick += delegate
                {
                    // The close request, and 30 seconds later (the program still running) the test's own way out:
                    // each tick ends the innermost dialog, then the loop.
                    if (timer.Interval == 3000)
                    {
                        foreach (Form form in Application.OpenForms)
                            assistantShown |= form is ConfigurationAssistant && form.Modal;
                        tray.CloseMessageReceived();
                        timer.Interval = 30000;
                        return;
                    }
                    timer.Interval = 500;
                    Form dialog = null;
                    foreach (Form form in Application.OpenForms)
                        if (form.Modal)
                            dialog = form;
                    if (dialog != null)
                        dialog.Dispose();
                    else
                        Application.ExitThread();
                };
                timer.Start();
                Application.Run(tray);
                ended = timer.Interval == 30000;
                timer.Dispose();
            }
            Assert.True(ended, "the program did not end");
            Assert.True(assistantShown);
        }
    }
}
