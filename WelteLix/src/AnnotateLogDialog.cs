/*
 * Lets the user type a one-line note that, on Return, is written to the diagnostic log at Info
 * severity with a fixed prefix, then closes the dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WelteLix
{
    public partial class AnnotateLogDialog : Form
    {
        public AnnotateLogDialog()
        {
            InitializeComponent();
        }

        private void AnnotateLogDialog_Load(object sender, EventArgs e)
        {
            // The icon is assigned when the form loads.
            Icon = Properties.Resources.ZalmeliaIcon16;
        }

        private void textBoxAnnotation_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                e.Handled = true;
                // Empty text logs nothing, but Return still closes the dialog.
                if (textBoxAnnotation.Text.Length > 0)
                    ElvaTor.DiagHelper.LogMessage(ElvaTor.DiagSeverity.Info,
                        string.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "USER ANNOTATION: {0}", textBoxAnnotation.Text));
                Close();
            }
        }
    }
}
