using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WelteLix
{
    /// <summary>
    /// Base of the console panels: paints PanelBackground stretched over the control, under its
    /// transparent children.
    /// </summary>
    public class BaseConsoleControl : UserControl
    {
        private Bitmap _panelBackground;

        public BaseConsoleControl()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer |
                ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, true);
            BackColor = Color.Transparent;
        }

        [Category("Appearance")]
        [Description("The bitmap painted as the panel's background")]
        public Bitmap PanelBackground
        {
            get { return _panelBackground; }
            set { _panelBackground = value; Invalidate(); }
        }

        /// <summary>
        /// Repaints the parent's area behind this control, and so this control and its children.
        /// </summary>
        public void InvalidateParentRect()
        {
            if (Parent != null)
            {
                Parent.Invalidate(new Rectangle(Location, Size), true);
            }
            else
            {
                Invalidate(true);
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
            if (_panelBackground != null)
            {
                e.Graphics.DrawImage(_panelBackground, ClientRectangle);
            }
        }
    }
}
