namespace WelteLix
{
    partial class LoginControl
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label labelEmail;
        private System.Windows.Forms.Label labelPassword;
        private System.Windows.Forms.TextBox textBoxEmail;
        private System.Windows.Forms.TextBox textBoxPassword;
        private System.Windows.Forms.TextBox textBoxConfirmPassword;
        private System.Windows.Forms.Label labelConfirmPassword;
        private System.Windows.Forms.ComboBox comboBoxQuestion;
        private System.Windows.Forms.ComboBox comboBoxCountry;
        private System.Windows.Forms.TextBox textBoxFirstName;
        private System.Windows.Forms.TextBox textBoxAnswer;
        private System.Windows.Forms.TextBox textBoxLastName;
        private System.Windows.Forms.CheckBox checkBoxOptIn;
        private System.Windows.Forms.Label labelSecurityQuestion;
        private System.Windows.Forms.Label labelSecurityAnswer;
        private System.Windows.Forms.Label labelFirstName;
        private System.Windows.Forms.Label labelLastName;
        private System.Windows.Forms.Label labelCountry;
        private System.Windows.Forms.LinkLabel linkForgotPassword;
        private System.Windows.Forms.CheckBox checkBoxCreate;
        private System.Windows.Forms.Label labelOptional;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.ErrorProvider errorProviderEmail;
        private System.Windows.Forms.ErrorProvider errorProviderPassword;
        private System.Windows.Forms.ErrorProvider errorProviderQ;
        private System.Windows.Forms.ErrorProvider errorProviderA;
        private System.Windows.Forms.ErrorProvider errorProviderFirstName;
        private System.Windows.Forms.ErrorProvider errorProviderLastName;
        private System.Windows.Forms.ErrorProvider errorProviderConfirmPasssword;
        private System.Windows.Forms.Label labelPasswordTip;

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoginControl));
            this.labelEmail = new System.Windows.Forms.Label();
            this.labelPassword = new System.Windows.Forms.Label();
            this.textBoxEmail = new System.Windows.Forms.TextBox();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.textBoxConfirmPassword = new System.Windows.Forms.TextBox();
            this.labelConfirmPassword = new System.Windows.Forms.Label();
            this.comboBoxQuestion = new System.Windows.Forms.ComboBox();
            this.comboBoxCountry = new System.Windows.Forms.ComboBox();
            this.textBoxFirstName = new System.Windows.Forms.TextBox();
            this.textBoxAnswer = new System.Windows.Forms.TextBox();
            this.textBoxLastName = new System.Windows.Forms.TextBox();
            this.checkBoxOptIn = new System.Windows.Forms.CheckBox();
            this.labelSecurityQuestion = new System.Windows.Forms.Label();
            this.labelSecurityAnswer = new System.Windows.Forms.Label();
            this.labelFirstName = new System.Windows.Forms.Label();
            this.labelLastName = new System.Windows.Forms.Label();
            this.labelCountry = new System.Windows.Forms.Label();
            this.linkForgotPassword = new System.Windows.Forms.LinkLabel();
            this.checkBoxCreate = new System.Windows.Forms.CheckBox();
            this.labelOptional = new System.Windows.Forms.Label();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.errorProviderEmail = new System.Windows.Forms.ErrorProvider(this.components);
            this.errorProviderPassword = new System.Windows.Forms.ErrorProvider(this.components);
            this.errorProviderQ = new System.Windows.Forms.ErrorProvider(this.components);
            this.errorProviderA = new System.Windows.Forms.ErrorProvider(this.components);
            this.errorProviderFirstName = new System.Windows.Forms.ErrorProvider(this.components);
            this.errorProviderLastName = new System.Windows.Forms.ErrorProvider(this.components);
            this.errorProviderConfirmPasssword = new System.Windows.Forms.ErrorProvider(this.components);
            this.labelPasswordTip = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderEmail)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderPassword)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderQ)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderA)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderFirstName)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderLastName)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderConfirmPasssword)).BeginInit();
            this.SuspendLayout();
            // 
            // labelEmail
            // 
            resources.ApplyResources(this.labelEmail, "labelEmail");
            this.labelEmail.Name = "labelEmail";
            // 
            // labelPassword
            // 
            resources.ApplyResources(this.labelPassword, "labelPassword");
            this.labelPassword.Name = "labelPassword";
            // 
            // textBoxEmail
            // 
            resources.ApplyResources(this.textBoxEmail, "textBoxEmail");
            this.textBoxEmail.Name = "textBoxEmail";
            this.toolTip.SetToolTip(this.textBoxEmail, resources.GetString("textBoxEmail.ToolTip"));
            // 
            // textBoxPassword
            // 
            resources.ApplyResources(this.textBoxPassword, "textBoxPassword");
            this.textBoxPassword.Name = "textBoxPassword";
            this.toolTip.SetToolTip(this.textBoxPassword, resources.GetString("textBoxPassword.ToolTip"));
            this.textBoxPassword.UseSystemPasswordChar = true;
            // 
            // textBoxConfirmPassword
            // 
            resources.ApplyResources(this.textBoxConfirmPassword, "textBoxConfirmPassword");
            this.textBoxConfirmPassword.Name = "textBoxConfirmPassword";
            this.toolTip.SetToolTip(this.textBoxConfirmPassword, resources.GetString("textBoxConfirmPassword.ToolTip"));
            this.textBoxConfirmPassword.UseSystemPasswordChar = true;
            // 
            // labelConfirmPassword
            // 
            resources.ApplyResources(this.labelConfirmPassword, "labelConfirmPassword");
            this.labelConfirmPassword.Name = "labelConfirmPassword";
            // 
            // comboBoxQuestion
            // 
            resources.ApplyResources(this.comboBoxQuestion, "comboBoxQuestion");
            this.comboBoxQuestion.FormattingEnabled = true;
            this.comboBoxQuestion.Name = "comboBoxQuestion";
            this.comboBoxQuestion.Sorted = true;
            this.toolTip.SetToolTip(this.comboBoxQuestion, resources.GetString("comboBoxQuestion.ToolTip"));
            // 
            // comboBoxCountry
            // 
            resources.ApplyResources(this.comboBoxCountry, "comboBoxCountry");
            this.comboBoxCountry.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxCountry.FormattingEnabled = true;
            this.comboBoxCountry.Name = "comboBoxCountry";
            this.comboBoxCountry.Sorted = true;
            this.toolTip.SetToolTip(this.comboBoxCountry, resources.GetString("comboBoxCountry.ToolTip"));
            // 
            // textBoxFirstName
            // 
            resources.ApplyResources(this.textBoxFirstName, "textBoxFirstName");
            this.textBoxFirstName.Name = "textBoxFirstName";
            this.toolTip.SetToolTip(this.textBoxFirstName, resources.GetString("textBoxFirstName.ToolTip"));
            // 
            // textBoxAnswer
            // 
            resources.ApplyResources(this.textBoxAnswer, "textBoxAnswer");
            this.textBoxAnswer.Name = "textBoxAnswer";
            this.toolTip.SetToolTip(this.textBoxAnswer, resources.GetString("textBoxAnswer.ToolTip"));
            // 
            // textBoxLastName
            // 
            resources.ApplyResources(this.textBoxLastName, "textBoxLastName");
            this.textBoxLastName.Name = "textBoxLastName";
            this.toolTip.SetToolTip(this.textBoxLastName, resources.GetString("textBoxLastName.ToolTip"));
            // 
            // checkBoxOptIn
            // 
            resources.ApplyResources(this.checkBoxOptIn, "checkBoxOptIn");
            this.checkBoxOptIn.Name = "checkBoxOptIn";
            this.toolTip.SetToolTip(this.checkBoxOptIn, resources.GetString("checkBoxOptIn.ToolTip"));
            this.checkBoxOptIn.UseVisualStyleBackColor = true;
            // 
            // labelSecurityQuestion
            // 
            resources.ApplyResources(this.labelSecurityQuestion, "labelSecurityQuestion");
            this.labelSecurityQuestion.Name = "labelSecurityQuestion";
            // 
            // labelSecurityAnswer
            // 
            resources.ApplyResources(this.labelSecurityAnswer, "labelSecurityAnswer");
            this.labelSecurityAnswer.Name = "labelSecurityAnswer";
            // 
            // labelFirstName
            // 
            resources.ApplyResources(this.labelFirstName, "labelFirstName");
            this.labelFirstName.Name = "labelFirstName";
            // 
            // labelLastName
            // 
            resources.ApplyResources(this.labelLastName, "labelLastName");
            this.labelLastName.Name = "labelLastName";
            // 
            // labelCountry
            // 
            resources.ApplyResources(this.labelCountry, "labelCountry");
            this.labelCountry.Name = "labelCountry";
            // 
            // linkForgotPassword
            // 
            resources.ApplyResources(this.linkForgotPassword, "linkForgotPassword");
            this.linkForgotPassword.Name = "linkForgotPassword";
            this.linkForgotPassword.TabStop = true;
            this.toolTip.SetToolTip(this.linkForgotPassword, resources.GetString("linkForgotPassword.ToolTip"));
            this.linkForgotPassword.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkForgotPassword_LinkClicked);
            // 
            // checkBoxCreate
            // 
            resources.ApplyResources(this.checkBoxCreate, "checkBoxCreate");
            this.checkBoxCreate.Name = "checkBoxCreate";
            this.toolTip.SetToolTip(this.checkBoxCreate, resources.GetString("checkBoxCreate.ToolTip"));
            this.checkBoxCreate.UseVisualStyleBackColor = true;
            this.checkBoxCreate.CheckedChanged += new System.EventHandler(this.checkBoxCreate_CheckedChanged);
            // 
            // labelOptional
            // 
            resources.ApplyResources(this.labelOptional, "labelOptional");
            this.labelOptional.Name = "labelOptional";
            // 
            // errorProviderEmail
            // 
            this.errorProviderEmail.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProviderEmail.ContainerControl = this;
            // 
            // errorProviderPassword
            // 
            this.errorProviderPassword.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProviderPassword.ContainerControl = this;
            // 
            // errorProviderQ
            // 
            this.errorProviderQ.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProviderQ.ContainerControl = this;
            // 
            // errorProviderA
            // 
            this.errorProviderA.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProviderA.ContainerControl = this;
            // 
            // errorProviderFirstName
            // 
            this.errorProviderFirstName.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProviderFirstName.ContainerControl = this;
            // 
            // errorProviderLastName
            // 
            this.errorProviderLastName.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProviderLastName.ContainerControl = this;
            // 
            // errorProviderConfirmPasssword
            // 
            this.errorProviderConfirmPasssword.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProviderConfirmPasssword.ContainerControl = this;
            // 
            // labelPasswordTip
            // 
            resources.ApplyResources(this.labelPasswordTip, "labelPasswordTip");
            this.labelPasswordTip.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.labelPasswordTip.Name = "labelPasswordTip";
            // 
            // LoginControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelPasswordTip);
            this.Controls.Add(this.labelOptional);
            this.Controls.Add(this.checkBoxCreate);
            this.Controls.Add(this.linkForgotPassword);
            this.Controls.Add(this.labelCountry);
            this.Controls.Add(this.labelLastName);
            this.Controls.Add(this.labelFirstName);
            this.Controls.Add(this.labelSecurityAnswer);
            this.Controls.Add(this.labelSecurityQuestion);
            this.Controls.Add(this.checkBoxOptIn);
            this.Controls.Add(this.textBoxLastName);
            this.Controls.Add(this.textBoxAnswer);
            this.Controls.Add(this.textBoxFirstName);
            this.Controls.Add(this.comboBoxCountry);
            this.Controls.Add(this.comboBoxQuestion);
            this.Controls.Add(this.labelConfirmPassword);
            this.Controls.Add(this.textBoxConfirmPassword);
            this.Controls.Add(this.textBoxPassword);
            this.Controls.Add(this.textBoxEmail);
            this.Controls.Add(this.labelPassword);
            this.Controls.Add(this.labelEmail);
            this.Name = "LoginControl";
            this.Load += new System.EventHandler(this.LoginControl_Load);
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderEmail)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderPassword)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderQ)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderA)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderFirstName)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderLastName)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderConfirmPasssword)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
