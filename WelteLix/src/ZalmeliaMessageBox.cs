using System;
using System.Drawing;
using System.Windows.Forms;

namespace WelteLix
{
    /// <summary>
    /// The product's message box: an icon, a message and the buttons of a
    /// ZalmeliaMessageBoxButtons set, captioned with the ZalmeliaMessageBoxButton_* strings.
    /// </summary>
    public class ZalmeliaMessageBox : ZalmeliaBaseForm
    {
        private const int Margin_ = 12;
        private const int ButtonWidth = 80;
        private const int ButtonHeight = 25;
        private const int MaxTextWidth = 400;

        private PictureBox pictureBoxIcon;
        private Label labelMessage;
        private FlowLayoutPanel panelButtons;

        private ZalmeliaMessageBox(string title, string text, ZalmeliaMessageBoxButtons buttons, ZalmeliaMessageBoxIcon icon)
            : base(false)
        {
            SuppressSavePosition = true;
            Text = title;
            Name = "ZalmeliaMessageBox";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            BackColor = SystemColors.Window;
            Icon = Properties.Resources.ZalmeliaIcon16;

            pictureBoxIcon = new PictureBox();
            pictureBoxIcon.Image = GetIconImage(icon);
            pictureBoxIcon.SizeMode = PictureBoxSizeMode.AutoSize;
            pictureBoxIcon.Location = new Point(Margin_, Margin_);
            pictureBoxIcon.BackColor = Color.Transparent;

            labelMessage = new Label();
            labelMessage.AutoSize = true;
            labelMessage.MaximumSize = new Size(MaxTextWidth, 0);
            labelMessage.Text = text;
            labelMessage.Name = "labelMessage";
            labelMessage.BackColor = Color.Transparent;

            panelButtons = new FlowLayoutPanel();
            panelButtons.FlowDirection = FlowDirection.RightToLeft;
            panelButtons.BackColor = Color.Transparent;
            panelButtons.Height = ButtonHeight + 6;

            // Buttons are added right to left, so the last one added is the leftmost.
            switch (buttons)
            {
                case ZalmeliaMessageBoxButtons.OkCancel:
                    CancelButton = AddButton(Properties.Resources.ZalmeliaMessageBoxButton_Cancel, DialogResult.Cancel);
                    AcceptButton = AddButton(Properties.Resources.ZalmeliaMessageBoxButton_OK, DialogResult.OK);
                    break;
                case ZalmeliaMessageBoxButtons.YesNo:
                    CancelButton = AddButton(Properties.Resources.ZalmeliaMessageBoxButton_No, DialogResult.No);
                    AcceptButton = AddButton(Properties.Resources.ZalmeliaMessageBoxButton_Yes, DialogResult.Yes);
                    break;
                case ZalmeliaMessageBoxButtons.RetryExit:
                    CancelButton = AddButton(Properties.Resources.ZalmeliaMessageBoxButton_Exit, DialogResult.Abort);
                    AcceptButton = AddButton(Properties.Resources.ZalmeliaMessageBoxButton_Retry, DialogResult.Retry);
                    break;
                default:
                    Button ok = AddButton(Properties.Resources.ZalmeliaMessageBoxButton_OK, DialogResult.OK);
                    AcceptButton = ok;
                    CancelButton = ok;
                    break;
            }

            Controls.Add(pictureBoxIcon);
            Controls.Add(labelMessage);
            Controls.Add(panelButtons);
            BottomMarginControl = panelButtons;
        }

        private Button AddButton(string text, DialogResult result)
        {
            Button button = new Button();
            button.Text = text;
            button.Size = new Size(ButtonWidth, ButtonHeight);
            button.DialogResult = result;
            button.UseVisualStyleBackColor = true;
            panelButtons.Controls.Add(button);
            return button;
        }

        private static Image GetIconImage(ZalmeliaMessageBoxIcon icon)
        {
            switch (icon)
            {
                case ZalmeliaMessageBoxIcon.Error:
                    return Properties.Resources.error;
                case ZalmeliaMessageBoxIcon.Warning:
                    return Properties.Resources.warning;
                default:
                    return Properties.Resources.information;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            // Lays out icon, text and button row from the text's measured size.
            int textLeft = pictureBoxIcon.Right + Margin_;
            labelMessage.Location = new Point(textLeft, Margin_);
            int contentBottom = Math.Max(pictureBoxIcon.Bottom, labelMessage.Bottom) + Margin_;
            int buttonsWidth = panelButtons.Controls.Count * (ButtonWidth + 6);
            int width = Math.Max(labelMessage.Right, buttonsWidth) + Margin_;
            panelButtons.Width = buttonsWidth;
            panelButtons.Location = new Point(width - Margin_ - buttonsWidth, contentBottom + Margin_);
            ClientSize = new Size(width, panelButtons.Bottom + Margin_);
            base.OnLoad(e);
        }

        /// <summary>
        /// Shows a modal message box owned by owner (which may be null) and returns the button the
        /// user chose; closing the box returns the result of its cancel button.
        /// </summary>
        public static DialogResult Show(IWin32Window owner, string title, string text,
            ZalmeliaMessageBoxButtons buttons, ZalmeliaMessageBoxIcon icon)
        {
            using (ZalmeliaMessageBox box = new ZalmeliaMessageBox(title, text, buttons, icon))
            {
                DialogResult result = box.ShowDialog(owner);
                if (result == DialogResult.Cancel && box.CancelButton != null)
                {
                    result = ((Button)box.CancelButton).DialogResult;
                }
                return result;
            }
        }
    }
}
