using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WelteLix
{
    public partial class AnnotateLogDialog : Form
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.textBoxAnnotation = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // textBoxAnnotation
            // 
            this.textBoxAnnotation.Location = new System.Drawing.Point(12, 12);
            this.textBoxAnnotation.Name = "textBoxAnnotation";
            this.textBoxAnnotation.Size = new System.Drawing.Size(532, 20);
            this.textBoxAnnotation.TabIndex = 0;
            this.textBoxAnnotation.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxAnnotation_KeyDown);
            // 
            // AnnotateLogDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(556, 41);
            this.Controls.Add(this.textBoxAnnotation);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AnnotateLogDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Annotate Diagnostic Log:";
            this.Load += new System.EventHandler(this.AnnotateLogDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.TextBox textBoxAnnotation;

    }
}
