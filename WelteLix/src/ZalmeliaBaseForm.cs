/*
 * A Windows Forms base form that styles and remembers the dialogs derived from it. When settings
 * access is on, it takes its font and title root from user settings, restores window placement and
 * the state of every nested ListView in OnLoad, and writes them back in OnFormClosing. Both are
 * stored in one placement dictionary, keyed by form Name and by "FormName.ListViewName". Painting
 * adds an optional blue gradient band and, when BottomMarginControl is set, a gray bottom margin
 * with etched lines, an optional wizard divider and a size grip. Ctrl+C copies a text dump of
 * visible controls, and Ctrl+Alt+A opens a log annotation dialog.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using CyveNix;
using ElvaTor;

namespace WelteLix
{
    /// <summary>
    /// Base form for zalmelia common dialogs
    /// </summary>
    [Description("Base form for zalmelia common dialogs - paints a two color background")]
    public class ZalmeliaBaseForm : Form
    {
        /// <summary>
        /// The dark and light etch colors draw the two one-pixel lines just above the bottom
        /// margin: dark at MarginTop, light at MarginTop + 1.
        /// </summary>
        private static Color ColorZalmeliaDarkEtch = Color.FromArgb(0xa5, 0xa2, 0xa5);
        private static Color ColorZalmeliaLightEtch = Color.FromArgb(0xff, 0xff, 0xff);
        /// <summary>
        /// These are the start and end colors of the vertical gradient that fills the bottom
        /// margin, below the etch lines.
        /// </summary>
        private static Color ColorZalmeliaGradientStart = Color.FromArgb(0xf3, 0xf3, 0xf3);
        private static Color ColorZalmeliaGradientEnd = Color.FromArgb(0xe5, 0xe5, 0xe5);

        /// <summary>
        /// These three colors make the optional background: Top fades to Mid over the band from
        /// BackgroundStart to BackgroundMid, then Mid fades to End from BackgroundMid down to
        /// MarginTop.
        /// </summary>
        private static Color ColorZalmeliaBackTop = Color.FromArgb(0xfb, 0xfd, 0xff);
        private static Color ColorZalmeliaBackMid = Color.FromArgb(0x72, 0xb6, 0xfb);
        private static Color ColorZalmeliaBackEnd = Color.FromArgb(0xf2, 0xf8, 0xfe);

        /// <summary>
        /// These are pixel rows in client coordinates. The upper band covers rows 97 to 162
        /// inclusive, so its height is 162 - 97 + 1 = 66.
        /// </summary>
        private const int BackgroundStart = 97;
        private const int BackgroundMid = 162;
        /// <summary>
        /// This is the side length of the square size grip drawn in the bottom-right corner of the
        /// client area.
        /// </summary>
        private const int SizeGripSize = 16;

        /// <summary>
        /// Nothing outside this control is laid out. The gap between its Bottom and the client
        /// bottom sets the margin's height, and that same gap is used as padding above its Top.
        /// </summary>
        private Control _bottomMarginControl;
        private Control _wizardDividerLeftControl;

        private Color _wizardDividerColor;
        private bool _drawWizardDivider;
        private bool _drawGradientBackground;

        /// <summary>
        /// This is written only through AppExitInProgress, which pushes the flag down to owned
        /// forms.
        /// </summary>
        private bool _appExitInProgress;
        private bool _suppressSavePosition;
        private bool _canAccessSettings;

        /// <summary>
        /// TitleStem is not read until UpdateTitle runs, so setting it after load does not change
        /// Text by itself.
        /// </summary>
        private string _titleStem;

        /// <summary>
        /// Initializes a new instance of the <see cref="ZalmeliaBaseForm"/> class.
        /// </summary>
        public ZalmeliaBaseForm() : this(true) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ZalmeliaBaseForm"/> class.
        /// </summary>
        /// <param name="canAccessSettings">if set to <c>true</c> [can access settings].</param>
        public ZalmeliaBaseForm(bool canAccessSettings)
        {
            // There are some circumstances, like Windows Embedded, in which certain user services
            // are not registered.  User32 will try to load the service and fail.  We have to
            // disallow settings in that case or we lose the ability to draw designers.
            if (DesignMode)
            {
                _canAccessSettings = false;
            }
            else
            {
                _canAccessSettings = canAccessSettings;
            }

            // KeyPreview lets OnKeyDown see key presses before the focused child does, so the
            // Ctrl+C and Ctrl+Alt+A shortcuts work from anywhere on the form.
            KeyPreview = true;

            if (_canAccessSettings)
            {
                this.Font = UserSettings.Settings.FontNormal; 
            }
            else
            {
                // Without settings, the font uses the system message box font family at a fixed
                // 8.25 points.
                this.Font = new Font(SystemFonts.MessageBoxFont.Name, 8.25f);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [app exit in progress].
        /// </summary>
        /// <value><c>true</c> if [app exit in progress]; otherwise, <c>false</c>.</value>
        [Browsable(false)]
        public bool AppExitInProgress
        {
            get { return _appExitInProgress; }
            set
            {
                _appExitInProgress = value;
                // The exit flag is pushed into every owned ZalmeliaBaseForm, which pass it on to
                // their own owned forms in turn. Owned forms of other types are skipped.
                if (null != OwnedForms)
                {
                    foreach (Form ownedForm in OwnedForms)
                    {
                        ZalmeliaBaseForm zalmeliaBaseForm = ownedForm as ZalmeliaBaseForm;
                        if (null != zalmeliaBaseForm)
                        {
                            // Owned forms are set to true here rather than to the incoming value,
                            // so clearing this form's flag leaves theirs unchanged.
                            zalmeliaBaseForm.AppExitInProgress = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can access settings.
        /// </summary>
        [Browsable(false)]
        protected bool CanAccessSettings
        {
            // This gates the title update and the placement load and save. Those are read in
            // OnLoad and OnFormClosing, so changing it takes effect at the next of those calls.
            get { return _canAccessSettings; }
            set { _canAccessSettings = value; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can save position.
        /// </summary>
        [Browsable(false)]
        protected bool SuppressSavePosition
        {
            // When true, OnLoad skips restoring window and ListView placement, and OnFormClosing
            // skips saving them. The LicenseChanged subscription is still made and removed.
            get { return _suppressSavePosition; }
            set { _suppressSavePosition = value; }
        }

        /// <summary>
        /// Gets or sets the bottom margin control.
        /// </summary>
        /// <value>The bottom margin control.</value>
        [Description("Sets the control used to determine the area of the bottom margin of the form (painted using MarginColor)")]
        [Category("Appearance")]
        public Control BottomMarginControl
        {
            get { return _bottomMarginControl; }
            // Each appearance setter calls Invalidate, so the margin, divider and background
            // repaint with the new value.
            set { _bottomMarginControl = value; Invalidate(); }
        }

        /// <summary>
        /// Gets or sets the color of the wizard divider.
        /// </summary>
        /// <value>The color of the wizard divider.</value>
        [Category("Appearance")]
        [Description("Gets or sets the color used to draw the wizard divider line")]
        [DefaultValue(typeof(SystemColors), "ControlText")]
        public Color WizardDividerColor
        {
            get { return _wizardDividerColor; }
            set { _wizardDividerColor = value; Invalidate(); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [draw wizard divider].
        /// </summary>
        /// <value><c>true</c> if [draw wizard divider]; otherwise, <c>false</c>.</value>
        [Category("Appearance")]
        [Description("Draws a vertical black line dividing the form")]
        [DefaultValue(false)]
        public bool DrawWizardDivider
        {
            get { return _drawWizardDivider; }
            set { _drawWizardDivider = value; Invalidate(); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [draw gradient background].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [draw gradient background]; otherwise, <c>false</c>.
        /// </value>
        [Category("Appearance")]
        [Description("Draws a blue gradient background on the form")]
        [DefaultValue(false)]
        public bool DrawGradientBackground
        {
            get { return _drawGradientBackground; }
            set { _drawGradientBackground = value; Invalidate(); }
        }

        /// <summary>
        /// Gets or sets the wizard divider left control.
        /// </summary>
        /// <value>The wizard divider left control.</value>
        [Category("Appearance")]
        [Description("The wizard divider is drawn to the left of this control")]
        public Control WizardDividerLeftControl
        {
            get { return _wizardDividerLeftControl; }
            set { _wizardDividerLeftControl = value; Invalidate(); }
        }

        /// <summary>
        /// Gets the wizard divider x offset.
        /// </summary>
        /// <value>The wizard divider x offset.</value>
        [Browsable(false)]
        public int WizardDividerXOffset
        {
            get
            {
                if (null != BottomMarginControl && null != WizardDividerLeftControl)
                {
                    // The divider sits one margin-gap to the right of the left control. For
                    // example, with Right = 150, client bottom 400 and margin control Bottom 380,
                    // the gap is 20 and the result is 170. If either control is unset, the result
                    // is 0.
                    return WizardDividerLeftControl.Right + (ClientRectangle.Bottom - BottomMarginControl.Bottom);
                }
                return 0;
            }
        }

        /// <summary>
        /// Gets the margin's top y value
        /// </summary>
        /// <value>The top as calculated using the bottom margin control.</value>
        [Browsable(false)]
        public int MarginTop
        {
            get
            {
                if (null == BottomMarginControl)
                {
                    return 0;
                }

                // The margin starts one gap above the control, mirroring the space below it. With
                // Top = 350, Bottom = 380 and client bottom 400, the gap is 20 and MarginTop is
                // 330. With no margin control, the result is 0.
                return BottomMarginControl.Top - (ClientRectangle.Bottom - BottomMarginControl.Bottom);
            }
        }

        /// <summary>
        /// Gets or sets the title stem, which appears after the company identifier
        /// </summary>
        /// <value>The title stem.</value>
        [Category("Appearance")]
        [Description("The stem of the title, appears after i.e. Zalmelia Backup - ")]
        public string TitleStem
        {
            get
            {
                return _titleStem;
            }
            set
            {
                _titleStem = value;
            }
        }
        /// <summary>
        /// Updates the title.
        /// </summary>
        protected virtual void UpdateTitle()
        {
            if (_canAccessSettings)
            {
                // This produces "TitleRoot - TitleStem". A null stem formats as empty and leaves
                // "TitleRoot - ". Without settings access, Text is left as the designer set it.
                // OnLoad and LicenseChanged both call this, and derived forms may override it.
                Text = string.Format(
                    CultureInfo.CurrentCulture,
                    "{0} - {1}",
                    UserSettings.Settings.TitleRoot,
                    TitleStem);
            }
        }

        /// <summary>
        /// Just to make the designer work with a ListView
        /// </summary>
        /// <param name="factor">ScaleFactor</param>
        /// <param name="specified">SpecifiedRectangle</param>
        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            base.ScaleControl(factor, specified);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Ctrl+C neither sets Handled nor suppresses the key, so the focused control still
            // gets its own copy. Any failure to build the dump or reach the clipboard is ignored.
            if (e.Control && e.KeyCode == Keys.C)
            {
                try
                {
                    StringBuilder dump = new StringBuilder();
                    DumpControl(this, 0, ref dump);
                    Clipboard.SetText(dump.ToString());
                }
                catch { /* CATCHALL */ }
            }
            if (e.Control && e.Alt && e.KeyCode == Keys.A)
            {
                // The dialog is modal, owned by this form, and disposed when it closes.
                using (AnnotateLogDialog dlg = new AnnotateLogDialog())
                {
                    dlg.ShowDialog(this);
                }
            }
            // The base call comes after both shortcuts, so KeyDown handlers attached to the form
            // still run for these keys.
            base.OnKeyDown(e);
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            // The base call first fills with BackColor, and the gradient bands are painted over
            // it.
            base.OnPaintBackground(pevent);
            try
            {
                if (DrawGradientBackground)
                {
                    // The upper band spans the full client width over rows 97 to 162 inclusive.
                    Rectangle top = new Rectangle(
                        0,
                        BackgroundStart,
                        ClientRectangle.Width,
                        (BackgroundMid - BackgroundStart) + 1);
                    // The lower band runs from row 162 to MarginTop inclusive. With MarginTop 330,
                    // its height is 330 - 162 + 1 = 169. With no margin control, MarginTop is 0
                    // and the height becomes negative.
                    Rectangle bottom = new Rectangle(
                        0,
                        BackgroundMid,
                        ClientRectangle.Width,
                        MarginTop - BackgroundMid + 1);
                    // LinearGradientBrush rejects an empty rectangle, so each band is drawn only
                    // when it has a positive width and height.
                    if (0 < bottom.Width && 0 < bottom.Height)
                    {
                        using (LinearGradientBrush brushBottom =
                            new LinearGradientBrush(bottom, ColorZalmeliaBackMid, ColorZalmeliaBackEnd, LinearGradientMode.Vertical))
                        {
                            pevent.Graphics.FillRectangle(brushBottom, bottom);
                        }
                    }
                    // The upper band is drawn after the lower one, so on row 162, where they meet,
                    // the upper band's end color wins.
                    if (0 < top.Width && 0 < top.Height)
                    {
                        using (LinearGradientBrush brushTop =
                            new LinearGradientBrush(top, ColorZalmeliaBackTop, ColorZalmeliaBackMid, LinearGradientMode.Vertical))
                        {
                            pevent.Graphics.FillRectangle(brushTop, top);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Paint errors are logged instead of thrown, so a bad layout cannot stop the form
                // from painting.
                DiagHelper.LogException(DiagSeverity.WarningDoNotContinue, "OnPaintBackground failed", ex);
            }
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // The margin, etch lines, divider and size grip are drawn only when a margin control
            // is set, because their positions all derive from it.
            if (null != BottomMarginControl)
            {
                try
                {
                    Rectangle bottomMargin = ClientRectangle;
                    int height = bottomMargin.Height;
                    // The fill starts two rows below MarginTop, leaving room for the etch lines.
                    // With MarginTop 330 and client height 400, the fill covers Y = 332 with
                    // height 68, the dark line sits on row 330 and the light line on row 331.
                    bottomMargin.Y = MarginTop + 2;
                    bottomMargin.Height = height - bottomMargin.Y;

                    if (0 < bottomMargin.Width && 0 < bottomMargin.Height)
                    {
                        using (LinearGradientBrush brush =
                            new LinearGradientBrush(bottomMargin, ColorZalmeliaGradientStart, ColorZalmeliaGradientEnd, LinearGradientMode.Vertical))
                        {
                            e.Graphics.FillRectangle(brush, bottomMargin);
                        }
                        using (Pen penDarkEtch = new Pen(ColorZalmeliaDarkEtch))
                        {
                            e.Graphics.DrawLine(penDarkEtch, bottomMargin.X, bottomMargin.Y - 2, bottomMargin.Right, bottomMargin.Y - 2);
                        }
                        using (Pen penLightEtch = new Pen(ColorZalmeliaLightEtch))
                        {
                            e.Graphics.DrawLine(penLightEtch, bottomMargin.X, bottomMargin.Y - 1, bottomMargin.Right, bottomMargin.Y - 1);
                        }

                        // The divider runs vertically at WizardDividerXOffset, from one margin-gap
                        // below the top to one gap above MarginTop. With gap 20 and MarginTop 330,
                        // that is from row 20 to row 310.
                        if (DrawWizardDivider && null != WizardDividerLeftControl)
                        {
                            int top = ClientRectangle.Bottom - BottomMarginControl.Bottom;
                            int xDivider = WizardDividerXOffset;

                            using (Pen p = new Pen(WizardDividerColor))
                            {
                                e.Graphics.DrawLine(p, xDivider, top, xDivider, MarginTop - top);
                            }
                        }

                        // The grip is painted by hand in the margin's end color, and only when
                        // SizeGripStyle is Show and the client area is larger than the grip in
                        // both directions.
                        if (SizeGripStyle.Show == SizeGripStyle)
                        {
                            if (ClientRectangle.Right > SizeGripSize)
                            {
                                if (ClientRectangle.Bottom > SizeGripSize)
                                {
                                    ControlPaint.DrawSizeGrip(
                                        e.Graphics,
                                        ColorZalmeliaGradientEnd,
                                        new Rectangle(
                                            ClientRectangle.Right - SizeGripSize,
                                            ClientRectangle.Bottom - SizeGripSize,
                                            SizeGripSize,
                                            SizeGripSize));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    DiagHelper.LogException(DiagSeverity.WarningDoNotContinue, "OnPaint failed", ex);
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        protected override void OnLoad(EventArgs e)
        {
            // The open is logged and the title set before base.OnLoad, so Load event handlers
            // already see the final title.
            if (!DesignMode)
            {
                DiagHelper.LogFormOpened(Name);
                UpdateTitle();
            }

            base.OnLoad(e);

            // Restoring is skipped off the UI thread, in the designer, and when settings access is
            // off.
            if (!DesignMode && !InvokeRequired && _canAccessSettings)
            {
                try
                {
                    // This subscription is removed in OnFormClosing under the same conditions.
                    // Removal works with a new delegate because delegates compare equal by target
                    // and method.
                    UserSettings.Settings.LicenseChanged += new UserSettingsLicenseChangedEventHandler(Settings_LicenseChanged);

                    if (!SuppressSavePosition)
                    {
                        // Window placement is keyed by the form's Name, so forms sharing a Name
                        // also share a saved placement.
                        if (UserSettings.Settings.PlacementDictionary.ContainsKey(Name))
                        {
                            Win32Helper.SetWindowPlacementBlob(this, UserSettings.Settings.PlacementDictionary[Name]);
                        }
                        // Every ListView in the control tree is restored, at any nesting depth.
                        LoadListViewBlobs(this);
                    }
                }
				catch (Exception ex)
                {
                    DiagHelper.LogException(DiagSeverity.WarningDoNotContinue, "OnLoad - Failed to load placements", ex);
                }
            }
        }

        void Settings_LicenseChanged(object sender, EventArgs e)
        {
            // The license event may be raised on another thread, so the title update is posted to
            // the form's thread rather than run directly.
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(UpdateTitle));
            }
            else
            {
                UpdateTitle();
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (!DesignMode && !InvokeRequired && _canAccessSettings)
            {
                try
                {
                    UserSettings.Settings.LicenseChanged -= new UserSettingsLicenseChangedEventHandler(Settings_LicenseChanged);
                    // If the form is already disposed, saving is skipped, because reading Handle
                    // would fail.
                    if (!SuppressSavePosition && !this.IsDisposed)
                    {
                        // A null blob leaves any previously saved placement in place.
                        byte[] placementBlob = Win32Helper.GetWindowPlacementBlob(Handle);
                        if (null != placementBlob)
                        {
                            // The entry is updated if it exists and added otherwise, so the
                            // dictionary keeps one entry per form Name.
                            if (UserSettings.Settings.PlacementDictionary.ContainsKey(Name))
                            {
                                UserSettings.Settings.PlacementDictionary[Name] = placementBlob;
                            }
                            else
                            {
                                UserSettings.Settings.PlacementDictionary.Add(Name, placementBlob);
                            }
                        }
                        // ListView state is saved even when no window placement blob was returned.
                        SaveListViewBlobs(this);
                    }
                }
                catch (Exception ex)
                {
                    DiagHelper.LogException(DiagSeverity.WarningDoNotContinue, "OnFormClosing - Failed to save placements", ex);
                }
            }
            // FormClosing handlers run only after the save and the unsubscribe have happened.
            base.OnFormClosing(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (!DesignMode)
            {
                // The close is logged with its reason and the DialogResult the form closed with.
                DiagHelper.LogFormClosed(Name, e.CloseReason, DialogResult);
            }
            base.OnFormClosed(e);
        }

        /// <summary>
        /// Determines whether the specified list view has position.
        /// </summary>
        /// <param name="listView">The list view.</param>
        /// <returns>
        /// 	<c>true</c> if the specified list view has position; otherwise, <c>false</c>.
        /// </returns>
        protected bool HasListViewPosition(ListView listView)
        {
            if (null == listView)
            {
                return false;
            }
            if (DesignMode)
            {
                return false;
            }
            // This checks only that a saved entry exists under "FormName.ListViewName". Whether
            // its contents would load is not checked.
            return UserSettings.Settings.PlacementDictionary.ContainsKey(GetListViewName(listView));
        }

        /// <summary>
        /// Loads the list view blob.
        /// </summary>
        /// <param name="listView">The list view.</param>
        public void LoadListViewPosition(ListView listView)
        {
            if (null == listView)
            {
                return;
            }
            if (DesignMode)
            {
                return;
            }

            string listViewName = GetListViewName(listView);

            if (UserSettings.Settings.PlacementDictionary.ContainsKey(listViewName))
            {
                // The saved blob is applied to the ListView only when an entry for its key exists.
                // Otherwise the ListView keeps its designer state.
                Win32Helper.SetListViewBlob(ref listView, UserSettings.Settings.PlacementDictionary[listViewName]);
            }
        }

        private string GetListViewName(ListView listView)
        {
            // For example, a form "MainForm" with a ListView "fileList" gives "MainForm.fileList".
            // ListViews with the same Name in different containers share a key.
            return Name + "." + listView.Name;
        }

        private void SaveListViewBlobs(Control ctl)
        {
            ListView listView = ctl as ListView;
            // Disposed ListViews are skipped, but their children are still visited below.
            if (null != listView && !listView.IsDisposed)
            {
                string listViewName = GetListViewName(listView);
                byte[] listViewBlob = Win32Helper.GetListViewBlob(ref listView);
                // A null blob leaves the previously saved entry unchanged. Otherwise the entry is
                // updated or added under the ListView's key.
                if (null != listViewBlob)
                {
                    if (UserSettings.Settings.PlacementDictionary.ContainsKey(listViewName))
                    {
                        UserSettings.Settings.PlacementDictionary[listViewName] = listViewBlob;
                    }
                    else
                    {
                        UserSettings.Settings.PlacementDictionary.Add(listViewName, listViewBlob);
                    }
                }
            }

            // The walk is depth-first and recursive, so ListViews nested in panels, tabs or other
            // ListViews are all saved.
            foreach (Control child in ctl.Controls)
            {
                SaveListViewBlobs(child);
            }
        }

        private void LoadListViewBlobs(Control ctl)
        {
            ListView listView = ctl as ListView;
            if (null != listView)
            {
                // LoadListViewPosition repeats the DesignMode and key checks for each ListView
                // found.
                LoadListViewPosition(listView);
            }

            foreach (Control child in ctl.Controls)
            {
                LoadListViewBlobs(child);
            }
        }

        private void DumpControl(Control c, int indent, ref StringBuilder dumpText)
        {
            // An invisible control is skipped along with its whole subtree.
            if (!c.Visible)
            {
                // skip invisible controls
                return;
            }

            // Each line is prefixed by dashes, two per nesting level. For example, a button
            // labeled OK directly on the form gives "--OK".
            dumpText.Append('-', indent);
            dumpText.Append(c.Text);
            dumpText.AppendLine();

            ListView listView = c as ListView;
            if (null != listView)
            {
                // The column headers come first, on one line, each followed by ", ", including the
                // last.
                dumpText.Append(' ', indent + 2);
                foreach (ColumnHeader col in listView.Columns)
                {
                    dumpText.Append(col.Text);
                    dumpText.Append(", ");
                }
                dumpText.AppendLine();

                // In VirtualMode the item collection cannot be enumerated, so items are fetched by
                // index, and each fetch goes through the ListView's virtual item retrieval.
                if (listView.VirtualMode)
                {
                    for (int i = 0; i < listView.Items.Count; i++)
                    {
                        ListViewItem item = listView.Items[i];
                        dumpText.Append(' ', indent + 2);
                        foreach (ListViewItem.ListViewSubItem subItem in item.SubItems)
                        {
                            dumpText.Append(subItem.Text);
                            dumpText.Append(", ");
                        }
                        dumpText.AppendLine();
                    }
                }
                else
                {
                    // Each item becomes one line of its subitem texts. The first subitem is the
                    // item's own text.
                    foreach (ListViewItem item in listView.Items)
                    {
                        dumpText.Append(' ', indent + 2);
                        foreach (ListViewItem.ListViewSubItem subItem in item.SubItems)
                        {
                            dumpText.Append(subItem.Text);
                            dumpText.Append(", ");
                        }
                        dumpText.AppendLine();
                    }
                }
            }

            foreach (Control child in c.Controls)
            {
                // Children are indented two more than their parent, so the dash count shows the
                // depth.
                DumpControl(child, indent + 2, ref dumpText);
            }
        }
    }
}
