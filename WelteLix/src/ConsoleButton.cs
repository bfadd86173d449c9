using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WelteLix
{
    /// <summary>
    /// Flat image button of the console: its background is ColdImage, HotImage while the mouse is
    /// over it, FocusImage while it has the focus.
    /// </summary>
    public class ConsoleButton : Button
    {
        private Image _coldImage;
        private Image _hotImage;
        private Image _focusImage;
        private bool _hot;

        public ConsoleButton()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            FlatStyle = FlatStyle.Flat;
            BackgroundImageLayout = ImageLayout.Stretch;
        }

        [Category("Appearance")]
        public Image ColdImage
        {
            get { return _coldImage; }
            set { _coldImage = value; UpdateBackground(); }
        }

        [Category("Appearance")]
        public Image HotImage
        {
            get { return _hotImage; }
            set { _hotImage = value; UpdateBackground(); }
        }

        [Category("Appearance")]
        public Image FocusImage
        {
            get { return _focusImage; }
            set { _focusImage = value; UpdateBackground(); }
        }

        private void UpdateBackground()
        {
            Image image = _coldImage;
            if (_hot && Enabled && _hotImage != null)
            {
                image = _hotImage;
            }
            else if (Focused && _focusImage != null)
            {
                image = _focusImage;
            }
            if (BackgroundImage != image)
            {
                BackgroundImage = image;
            }
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            _hot = true;
            UpdateBackground();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            _hot = false;
            UpdateBackground();
            base.OnMouseLeave(e);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            UpdateBackground();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            UpdateBackground();
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            UpdateBackground();
        }
    }
}
