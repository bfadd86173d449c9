using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Security.Permissions;

namespace WelteLix
{
    [Description("Inherited ListView with support for trapping double click events")]
    public class ZalmeliaSetSelectListView : ListView
    {

        /// <summary>
        /// Win32 message for a left-button double click in the client area.
        /// </summary>
        private const int WM_LBUTTONDBLCLK = 0x203;

        [Category("Action")]
 		[Description("Occurs when the mouse is double clicked, allows the event to be canceled")]
        public event ZalmeliaDoubleClickEventHandler ZalmeliaDoubleClick;
        /// <summary>
        /// Uses CancelEventArgs so a handler can stop the control's built-in double-click handling.
        /// </summary>
        [Description("Delegate with CancelEventArgs to trap double click")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
        public delegate void ZalmeliaDoubleClickEventHandler(object sender, CancelEventArgs e);

        /// <summary>
        /// Under Mono the rows are a child window of their own, so WM_LBUTTONDBLCLK never reaches WndProc; the double
        /// click is raised from the list view's MouseDoubleClick instead. Mono has already toggled the selected rows'
        /// check boxes by then, so a cancelled double click toggles them back.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            CancelEventArgs ce = new CancelEventArgs();
            if (Environment.OSVersion.Platform == PlatformID.Unix && ZalmeliaDoubleClick != null)
                ZalmeliaDoubleClick(this, ce);
            if (!ce.Cancel)
                base.OnMouseDoubleClick(e);
            else if (this.CheckBoxes)
                foreach (ListViewItem item in this.SelectedItems)
                    item.Checked = !item.Checked;
        }

        [SecurityPermissionAttribute(SecurityAction.Demand, Unrestricted = true)]
        protected override void WndProc(ref Message m)
        {
            // True means the message is passed on to the base ListView. It is set to false only
            // when a double click is cancelled.
            bool nodefault = true;

            switch (m.Msg)
            {
                case WM_LBUTTONDBLCLK:
                    CancelEventArgs ce = new CancelEventArgs();
                    if (ZalmeliaDoubleClick != null)
                        ZalmeliaDoubleClick(this, ce);

                    // If a handler cancels, the base WndProc never sees the message, so the
                    // built-in double-click behaviour and the standard DoubleClick event do not
                    // happen.
                    if (ce.Cancel)
                        nodefault = false;
                    break;
               default:
                    break;
            }

            // The check skips base processing if a handler disposed the control while handling the
            // double click.
            if (nodefault && !this.IsDisposed)
            {
                base.WndProc(ref m);
            }
        }
    }
}
