using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using CyveNix;
using ElvaTor;

namespace WelteLix
{
    /// <summary>
    /// Base of the wizards (RestoreWizard, PurgeWizard): hosts ZalmeliaBaseWizardPage pages as
    /// direct children right of the wizard divider, lists the enabled pages' ProgressLabelText
    /// under LabelOffsetControl, and drives Back/Next/Finish/Cancel from the pages' events.
    /// </summary>
    public class ZalmeliaBaseWizard : ZalmeliaBaseForm
    {
        private const int LabelSpacing = 6;

        private WizardPageCollection _pages;
        private Dictionary<ZalmeliaBaseWizardPage, Label> _progressLabels = new Dictionary<ZalmeliaBaseWizardPage, Label>();
        private Control _labelOffsetControl;
        private string _closeMessageBoxTitle;
        private string _closeMessageBoxMessage;
        private string _finishText;
        private int _currentPage = -1;
        private bool _closeConfirmed;
        private bool _loaded;

        private Button buttonBack;
        private Button buttonNext;
        private Button buttonCancel;
        private LinkLabel linkOnlineHelp;

        public ZalmeliaBaseWizard()
        {
            _pages = new WizardPageCollection(this);
            InitializeComponent();
        }

        #region Properties

        /// <summary>
        /// The pages in display order. A page added here is hooked up and becomes a child of the
        /// wizard.
        /// </summary>
        [Browsable(false)]
        public Collection<ZalmeliaBaseWizardPage> Pages
        {
            get { return _pages; }
        }

        /// <summary>
        /// The progress labels are listed below this control, starting at its left edge.
        /// </summary>
        [Category("Appearance")]
        public Control LabelOffsetControl
        {
            get { return _labelOffsetControl; }
            set { _labelOffsetControl = value; LayoutProgressLabels(); }
        }

        /// <summary>
        /// When set, closing the wizard before it finishes asks the user with this title and
        /// CloseMessageBoxMessage.
        /// </summary>
        [Category("Behavior")]
        public string CloseMessageBoxTitle
        {
            get { return _closeMessageBoxTitle; }
            set { _closeMessageBoxTitle = value; }
        }

        [Category("Behavior")]
        public string CloseMessageBoxMessage
        {
            get { return _closeMessageBoxMessage; }
            set { _closeMessageBoxMessage = value; }
        }

        /// <summary>
        /// The page shown now, or null before the wizard is loaded.
        /// </summary>
        [Browsable(false)]
        public ZalmeliaBaseWizardPage CurrentPage
        {
            get { return (_currentPage >= 0 && _currentPage < _pages.Count) ? _pages[_currentPage] : null; }
        }

        #endregion

        #region Page handling

        private void AttachPage(ZalmeliaBaseWizardPage page)
        {
            page.WizardButtonStatesChanged += new WizardButtonStatesEventHandler(page_WizardButtonStatesChanged);
            page.WizardPageStateChangeRequest += new WizardPageStateEventHandler(page_WizardPageStateChangeRequest);
            page.WizardAbortRequested += new WizardAbortEventHandler(page_WizardAbortRequested);
            page.WizardFinishText += new WizardFinishTextEventHandler(page_WizardFinishText);
            page.WizardNext += new WizardNextEventHandler(page_WizardNext);
            page.Visible = false;
            Controls.Add(page);

            Label label = new Label();
            label.AutoSize = true;
            label.BackColor = Color.Transparent;
            label.Text = page.ProgressLabelText;
            Controls.Add(label);
            label.BringToFront();
            _progressLabels[page] = label;
            LayoutProgressLabels();
        }

        private void DetachPage(ZalmeliaBaseWizardPage page)
        {
            page.WizardButtonStatesChanged -= new WizardButtonStatesEventHandler(page_WizardButtonStatesChanged);
            page.WizardPageStateChangeRequest -= new WizardPageStateEventHandler(page_WizardPageStateChangeRequest);
            page.WizardAbortRequested -= new WizardAbortEventHandler(page_WizardAbortRequested);
            page.WizardFinishText -= new WizardFinishTextEventHandler(page_WizardFinishText);
            page.WizardNext -= new WizardNextEventHandler(page_WizardNext);
            Controls.Remove(page);
            Label label;
            if (_progressLabels.TryGetValue(page, out label))
            {
                _progressLabels.Remove(page);
                Controls.Remove(label);
                label.Dispose();
            }
        }

        private int FindEnabledPage(int start, int step)
        {
            for (int i = start; i >= 0 && i < _pages.Count; i += step)
            {
                if (_pages[i].PageEnabled)
                {
                    return i;
                }
            }
            return -1;
        }

        private void ShowPage(int index)
        {
            ZalmeliaBaseWizardPage page = _pages[index];
            _currentPage = index;
            page.Visible = true;
            page.BringToFront();
            for (int i = 0; i < _pages.Count; ++i)
            {
                if (i != index)
                {
                    _pages[i].Visible = false;
                }
            }
            DiagHelper.LogMessage(DiagSeverity.Info, page.Name + " wizard page is activated");
            page.PageActivated();
            UpdateButtons();
            LayoutProgressLabels();
        }

        private void LayoutProgressLabels()
        {
            int x = 12;
            int y = 12;
            if (_labelOffsetControl != null)
            {
                x = _labelOffsetControl.Left;
                y = _labelOffsetControl.Bottom + 2 * LabelSpacing;
            }
            foreach (ZalmeliaBaseWizardPage page in _pages)
            {
                Label label;
                if (!_progressLabels.TryGetValue(page, out label))
                {
                    continue;
                }
                label.Text = page.ProgressLabelText;
                label.Visible = page.PageEnabled;
                label.Font = (page == CurrentPage) ? new Font(Font, FontStyle.Bold) : Font;
                if (label.Visible)
                {
                    label.Location = new Point(x, y);
                    y += label.Height + LabelSpacing;
                }
            }
        }

        private void UpdateButtons()
        {
            ZalmeliaBaseWizardPage page = CurrentPage;
            if (page == null)
            {
                return;
            }
            WizardButtonStates states = page.ButtonStates;
            bool isLast = FindEnabledPage(_currentPage + 1, 1) < 0;
            buttonNext.Text = isLast ? (string.IsNullOrEmpty(_finishText) ? Properties.Resources.Wizard_FinishTextFinish : _finishText) : "&Next >";
            buttonNext.Enabled = (states & WizardButtonStates.NextDisabled) == 0;
            buttonBack.Enabled = (states & WizardButtonStates.BackDisabled) == 0 && FindEnabledPage(_currentPage - 1, -1) >= 0;
            buttonCancel.Enabled = (states & WizardButtonStates.CancelDisabled) == 0;
            ControlBox = buttonCancel.Enabled;
        }

        /// <summary>
        /// Moves to the next enabled page if the current page allows it; on the last page the
        /// wizard finishes with DialogResult.OK.
        /// </summary>
        public void GoNext()
        {
            ZalmeliaBaseWizardPage page = CurrentPage;
            if (page == null || !page.AllowNextNavigation())
            {
                return;
            }
            int next = FindEnabledPage(_currentPage + 1, 1);
            if (next < 0)
            {
                _closeConfirmed = true;
                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                ShowPage(next);
            }
        }

        /// <summary>
        /// Moves to the previous enabled page if the current page allows it.
        /// </summary>
        public void GoBack()
        {
            ZalmeliaBaseWizardPage page = CurrentPage;
            if (page == null || !page.AllowBackNavigation())
            {
                return;
            }
            int previous = FindEnabledPage(_currentPage - 1, -1);
            if (previous >= 0)
            {
                ShowPage(previous);
            }
        }

        #endregion

        #region Page events

        private void page_WizardButtonStatesChanged(object sender, WizardButtonStatesEventArgs e)
        {
            if (sender == CurrentPage)
            {
                UpdateButtons();
            }
        }

        private void page_WizardPageStateChangeRequest(object sender, WizardPageStateEventArgs e)
        {
            foreach (ZalmeliaBaseWizardPage page in _pages)
            {
                if (page.Name == e.PageName)
                {
                    page.PageEnabled = e.Enable;
                }
            }
            UpdateButtons();
            LayoutProgressLabels();
        }

        private void page_WizardAbortRequested(object sender, WizardAbortEventArgs e)
        {
            _closeConfirmed = true;
            DialogResult = e.DialogResult;
            Close();
        }

        private void page_WizardFinishText(object sender, WizardFinishTextEventArgs e)
        {
            _finishText = e.FinishText;
            UpdateButtons();
        }

        private void page_WizardNext(object sender, EventArgs e)
        {
            if (sender == CurrentPage)
            {
                GoNext();
            }
        }

        #endregion

        #region Form events

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (DesignMode || _pages.Count == 0)
            {
                return;
            }
            // The form grows to hold the largest page right of the divider and above the margin.
            int pageLeft = WizardDividerXOffset + 1;
            int width = 0;
            int height = 0;
            foreach (ZalmeliaBaseWizardPage page in _pages)
            {
                page.Location = new Point(pageLeft, 0);
                width = Math.Max(width, page.Width);
                height = Math.Max(height, page.Height);
            }
            int marginHeight = ClientSize.Height - MarginTop;
            ClientSize = new Size(Math.Max(ClientSize.Width, pageLeft + width), Math.Max(ClientSize.Height, height + marginHeight));
            // Centred at its new size and kept on the screen's working area (Mono centres after OnLoad and does not).
            if (StartPosition == FormStartPosition.CenterParent)
            {
                CenterToParent();
                StartPosition = FormStartPosition.Manual;
            }
            Rectangle area = Screen.GetWorkingArea(this);
            Location = new Point(Math.Max(area.Left, Math.Min(Left, area.Right - Width)), Math.Max(area.Top, Math.Min(Top, area.Bottom - Height)));
            _loaded = true;
            int first = FindEnabledPage(0, 1);
            if (first >= 0)
            {
                ShowPage(first);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (!_closeConfirmed && DialogResult != DialogResult.OK && _loaded)
            {
                // A wizard left before it finishes asks first, if the wizard has a question set.
                if (!buttonCancel.Enabled && e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    return;
                }
                if (!string.IsNullOrEmpty(_closeMessageBoxTitle) && e.CloseReason == CloseReason.UserClosing &&
                    ZalmeliaMessageBox.Show(this, _closeMessageBoxTitle, _closeMessageBoxMessage,
                        ZalmeliaMessageBoxButtons.YesNo, ZalmeliaMessageBoxIcon.Question) != DialogResult.Yes)
                {
                    e.Cancel = true;
                    return;
                }
                DialogResult = DialogResult.Cancel;
            }
            _closeConfirmed = true;
            foreach (ZalmeliaBaseWizardPage page in _pages)
            {
                try
                {
                    page.WizardClosing();
                }
                catch (Exception ex)
                {
                    DiagHelper.LogException(DiagSeverity.Error, "WizardClosing failed for " + page.Name, ex);
                }
            }
            base.OnFormClosing(e);
        }

        private void buttonNext_Click(object sender, EventArgs e)
        {
            GoNext();
        }

        private void buttonBack_Click(object sender, EventArgs e)
        {
            GoBack();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void linkOnlineHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                if (CurrentPage != null)
                {
                    HelpLauncher.ShowTopic(CurrentPage.HelpTopic);
                }
            }
            catch (Exception ex)
            {
                DiagHelper.LogException(DiagSeverity.Error, "Failed to show wizard help", ex);
            }
        }

        #endregion

        private void InitializeComponent()
        {
            this.buttonBack = new Button();
            this.buttonNext = new Button();
            this.buttonCancel = new Button();
            this.linkOnlineHelp = new LinkLabel();
            this.SuspendLayout();
            this.ClientSize = new Size(600, 420);
            AnchorStyles bottomRight = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCancel.Anchor = bottomRight;
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.Location = new Point(600 - 12 - 75, 420 - 12 - 23);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            this.buttonNext.Anchor = bottomRight;
            this.buttonNext.Size = new Size(75, 23);
            this.buttonNext.Location = new Point(this.buttonCancel.Left - 12 - 75, this.buttonCancel.Top);
            this.buttonNext.Name = "buttonNext";
            this.buttonNext.Text = "&Next >";
            this.buttonNext.UseVisualStyleBackColor = true;
            this.buttonNext.Click += new EventHandler(this.buttonNext_Click);
            this.buttonBack.Anchor = bottomRight;
            this.buttonBack.Size = new Size(75, 23);
            this.buttonBack.Location = new Point(this.buttonNext.Left - 6 - 75, this.buttonCancel.Top);
            this.buttonBack.Name = "buttonBack";
            this.buttonBack.Text = "< &Back";
            this.buttonBack.UseVisualStyleBackColor = true;
            this.buttonBack.Click += new EventHandler(this.buttonBack_Click);
            this.linkOnlineHelp.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.linkOnlineHelp.AutoSize = true;
            this.linkOnlineHelp.BackColor = Color.Transparent;
            this.linkOnlineHelp.Location = new Point(12, this.buttonCancel.Top + 5);
            this.linkOnlineHelp.Name = "linkOnlineHelp";
            this.linkOnlineHelp.Text = "Online Help";
            this.linkOnlineHelp.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkOnlineHelp_LinkClicked);
            this.AcceptButton = this.buttonNext;
            this.BackColor = SystemColors.Window;
            this.BottomMarginControl = this.buttonCancel;
            this.Controls.Add(this.buttonBack);
            this.Controls.Add(this.buttonNext);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.linkOnlineHelp);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.WizardDividerColor = SystemColors.ControlDark;
            this.Name = "ZalmeliaBaseWizard";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Page list that hooks each page into the wizard as it is added or removed.
        /// </summary>
        private class WizardPageCollection : Collection<ZalmeliaBaseWizardPage>
        {
            private ZalmeliaBaseWizard _wizard;

            public WizardPageCollection(ZalmeliaBaseWizard wizard)
            {
                _wizard = wizard;
            }

            protected override void InsertItem(int index, ZalmeliaBaseWizardPage item)
            {
                base.InsertItem(index, item);
                _wizard.AttachPage(item);
            }

            protected override void RemoveItem(int index)
            {
                _wizard.DetachPage(this[index]);
                base.RemoveItem(index);
            }

            protected override void SetItem(int index, ZalmeliaBaseWizardPage item)
            {
                _wizard.DetachPage(this[index]);
                base.SetItem(index, item);
                _wizard.AttachPage(item);
            }
        }
    }
}
