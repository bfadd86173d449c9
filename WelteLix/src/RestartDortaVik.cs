using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.ServiceProcess;
using System.Windows.Forms;
using ElvaTor;
using PelteRel;
using WelteLix.Properties;

namespace WelteLix
{
    /// <summary>
    /// Stops the DortaVik service, reinstalls it and its event log, starts it and connects to it as the clients
    /// do, showing each step. With exitAfterStop (uninstall) it ends once the service has stopped; with norun it
    /// does not start the service.
    /// </summary>
    public class RestartDortaVik : ZalmeliaBaseForm
    {
        private readonly bool m_CloseWhenDone;
        private readonly bool m_ExitAfterStop;
        private readonly bool m_NoRun;
        private readonly ListBox listSteps = new ListBox();
        private readonly Button buttonClose = new Button();
        private readonly BackgroundWorker m_Worker = new BackgroundWorker();

        public RestartDortaVik(bool closeWhenDone, bool exitAfterStop, bool norun) : base(false)
        {
            m_CloseWhenDone = closeWhenDone;
            m_ExitAfterStop = exitAfterStop;
            m_NoRun = norun;
            Text = exitAfterStop ? Resources.RestartDortaVik_TitleUninstall : Resources.RestartDortaVik_TitleStart;
            Icon = Resources.ZalmeliaIcon16;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(420, 250);
            listSteps.SetBounds(12, 12, 396, 190);
            buttonClose.SetBounds(333, 215, 75, 23);
            buttonClose.Text = Resources.ZalmeliaMessageBoxButton_Cancel;
            buttonClose.Click += (sender, e) => Close();
            Controls.Add(listSteps);
            Controls.Add(buttonClose);
            m_Worker.WorkerReportsProgress = true;
            m_Worker.DoWork += worker_DoWork;
            m_Worker.ProgressChanged += (sender, e) => showStep((string)e.UserState);
            m_Worker.RunWorkerCompleted += worker_RunWorkerCompleted;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (!SystemInfo.IsAdmin())
            {
                ZalmeliaMessageBox.Show(this, Resources.RestartDortaVik_NeedAdminMBTitle, Resources.RestartDortaVik_NeedAdminMBMessage, ZalmeliaMessageBoxButtons.Ok, ZalmeliaMessageBoxIcon.Error);
                Close();
                return;
            }
            m_Worker.RunWorkerAsync();
        }

        private void showStep(string step)
        {
            // The previous step is done once the next one begins.
            if (listSteps.Items.Count > 0)
                listSteps.Items[listSteps.Items.Count - 1] = "\u2713 " + ((string)listSteps.Items[listSteps.Items.Count - 1]).Substring(2);
            if (step != null)
                listSteps.Items.Add("  " + step);
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            int timeoutMs = Settings.Default.RestartDortaVik_TimeoutMins * 60 * 1000;
            if (ServiceCtrl.GetDortaVikStatus() != ServiceControllerStatus.Stopped)
            {
                m_Worker.ReportProgress(0, Resources.RestartDortaVik_Stop);
                m_Worker.ReportProgress(0, Resources.RestartDortaVik_StopPending);
                if (!ServiceCtrl.StopZalmeliaService(timeoutMs))
                    throw new ZalmeliaException(Resources.RestartDortaVik_StopPending);
            }
            if (m_ExitAfterStop)
                return;
            m_Worker.ReportProgress(0, Resources.RestartDortaVik_Uninstall);
            ServiceCtrl.UninstallZalmeliaService();
            m_Worker.ReportProgress(0, Resources.RestartDortaVik_RemoveEventLog);
            if (EventLog.SourceExists(Settings.Default.EventLog_Source))
                EventLog.DeleteEventSource(Settings.Default.EventLog_Source);
            m_Worker.ReportProgress(0, Resources.RestartDortaVik_Install);
            ServiceCtrl.InstallZalmeliaService();
            m_Worker.ReportProgress(0, Resources.RestartDortaVik_CreateEventLog);
            EventLog.CreateEventSource(Settings.Default.EventLog_Source, Settings.Default.EventLog_Log);
            if (m_NoRun)
                return;
            m_Worker.ReportProgress(0, Resources.RestartDortaVik_Start);
            m_Worker.ReportProgress(0, Resources.RestartDortaVik_StartPending);
            if (!ServiceCtrl.StartZalmeliaService(timeoutMs, 1))
                throw new ZalmeliaException(Resources.RestartDortaVik_StartPending);
            m_Worker.ReportProgress(0, Resources.RestartDortaVik_Connect);
            using (DortaVikConnection connection = new DortaVikConnection(true))
            {
                connection.ConnectClient("DortaVikClient");
                connection.DortaVikCtrl.IsLocalBkupTaskRunning();
            }
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                DiagHelper.LogException(DiagSeverity.Error, "RestartDortaVik failed", e.Error);
                listSteps.Items.Add("\u2717 " + e.Error.Message);
            }
            else
            {
                showStep(null);
            }
            buttonClose.Text = Resources.ZalmeliaMessageBoxButton_OK;
            if (m_CloseWhenDone && e.Error == null)
            {
                Timer closeTimer = new Timer();
                closeTimer.Interval = 2000;
                closeTimer.Tick += (s, a) => { closeTimer.Stop(); Close(); };
                closeTimer.Start();
            }
        }
    }
}
