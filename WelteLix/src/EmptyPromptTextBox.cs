namespace WelteLix
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.Security.Permissions;
    using System.Windows.Forms;
    using ElvaTor;

    /// <summary>
    /// TextBox that displays a prompt when it doesn't have content
    /// </summary>

    public class EmptyPromptTextBox : TextBox
    {
        private Font _emptyPromptFont;
        private Color _emptyPromptColor;
        private string _emptyPromptText;
        private bool _preventFocusWhenEmpty;

        /// <summary>
        /// Constructor
        /// </summary>
        public EmptyPromptTextBox()
        {
            // The prompt defaults to the control's own font and color and an empty string, so
            // nothing visible is drawn until EmptyPromptText is set.
            _emptyPromptColor = this.ForeColor;
            _emptyPromptFont = this.Font;
            _emptyPromptText = string.Empty;

            _preventFocusWhenEmpty = true;
        }

        /// <summary>
        /// The font used to display EmptyPromptText when the TextBox is empty 
        /// </summary>
        [Category("Appearance"),
        Browsable(true),
        Description("The font used to display EmptyPromptText when the TextBox is empty")]
        public Font EmptyPromptFont
        {
            get { return _emptyPromptFont; }
            set
            {
                _emptyPromptFont = value;
                // Invalidate forces a repaint so a changed prompt setting appears at once.
                Invalidate();
            }
        }

        /// <summary>
        /// The color used to display EmptyPromptText when the TextBox is empty 
        /// </summary>
        [Category("Appearance"),
        Browsable(true),
        Description("The color used to display EmptyPromptText when the TextBox is empty")]
        public Color EmptyPromptColor
        {
            get { return _emptyPromptColor; }
            set
            {
                _emptyPromptColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// The text displayed to prompt the user when the TextBox is empty 
        /// </summary>
        [Category("Appearance"),
        Browsable(true),
        Description("The text displayed to prompt the user when the TextBox is empty")]
        public string EmptyPromptText
        {
            get { return _emptyPromptText; }
            set
            {
                _emptyPromptText = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Prvents focus when the TextBox is empty (focus passed to the next control)
        /// </summary>
        [Category("Focus"),
        Browsable(true),
        Description("Prvents focus when the TextBox is empty (focus passed to the next control)")]
        public bool PreventFocusWhenEmpty
        {
            get { return _preventFocusWhenEmpty; }
            set { _preventFocusWhenEmpty = value; }
        }

        /// <summary>
        /// Possible prevent focus by passing to the next control
        /// </summary>
        /// <param name="e">EventArgs</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        protected override void OnEnter(EventArgs e)
        {
            bool passThrough = true;
            // Focus is refused only while the text is empty; once it holds any text, the box
            // behaves like a normal TextBox.
            if (PreventFocusWhenEmpty && Text.Length == 0)
            {
                passThrough = false;
            }

            if (passThrough)
            {
                // When focus is passed on, base.OnEnter is skipped, so this control never raises
                // its Enter event.
                base.OnEnter(e);
            }
            else
            {
                try
                {
                    // This throws if Parent is null or there is no next control; the failure is
                    // logged and focus stays where it is.
                    Parent.GetNextControl(this, true).Focus();
                }
                catch (Exception x)
                {
                    DiagHelper.LogException(DiagSeverity.Alert, "EmptyPromptTextBox.OnEnter failed", x);
                }
            }
        }

        /// <summary>
        /// Adds the EmptyPromptText to empty TextBoxes if not indicated
        /// </summary>
        /// <param name="m">The Windows Message to process</param>
        [SecurityPermission(SecurityAction.Demand, Unrestricted = true)]
        protected override void WndProc(ref Message m)
        {
            // The base control paints its own content first; the prompt is drawn afterwards on
            // top, so swapping these steps would let the base paint erase the prompt.
            base.WndProc(ref m);

            // Only repaints with no text get the prompt, so it disappears as soon as any character
            // is typed and returns when the text is cleared.
            if ((m.Msg == 15) // WM_PAINT
                && (Text.Length == 0))
            {
                // EndEllipsis trims a prompt longer than the client area with "..." instead of
                // wrapping it onto a second line.
                TextFormatFlags flags = TextFormatFlags.EndEllipsis | TextFormatFlags.NoPadding;
                Rectangle rect = ClientRectangle;

                switch (this.TextAlign)
                {
                    case HorizontalAlignment.Left:
                        flags |= TextFormatFlags.Left;
                        // Small offsets nudge the prompt toward where typed text would appear;
                        // left alignment is also shifted one pixel right.
                        rect.Offset(1, 2);
                        break;
                    case HorizontalAlignment.Right:
                        flags |= TextFormatFlags.Right;
                        rect.Offset(0, 2);
                        break;
                    case HorizontalAlignment.Center:
                        flags |= TextFormatFlags.HorizontalCenter;
                        rect.Offset(0, 2);
                        break;
                }

                using (Graphics g = this.CreateGraphics())
                {
                    TextRenderer.DrawText(g, EmptyPromptText, EmptyPromptFont, rect, EmptyPromptColor, BackColor, flags);
                }
            }
        }
    }
}
