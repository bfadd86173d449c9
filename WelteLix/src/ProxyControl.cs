/*
 * A WinForms user control for the proxy host, port and credentials kept in
 * CyveNix.UserSettings.Settings. SaveSettings runs ValidateSettings before writing anything, then
 * calls SetWebServicesProxy. The two checkboxes call UpdateState, which enables each field group
 * only when the checkboxes above it are ticked. ReloadSettings turns null strings into empty text
 * boxes, and SaveSettings turns empty text back into null.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using WelteLix;
using WelteLix.Properties;

namespace WelteLix
{
	/// <summary>
	/// Edits the proxy settings in CyveNix.UserSettings.Settings; they are loaded on Load
	/// and written only by SaveSettings.
	/// </summary>
	public class ProxyControl
		: UserControl
	{
		private System.ComponentModel.IContainer components;
		private CheckBox checkBoxUseProxy;
		private CheckBox checkBoxUseProxyAuthenication;
		private Label labelHost;
		private Label labelPort;
		private Label labelUsername;
		private Label labelPassword;
		private TextBox textBoxHost;
		private TextBox textBoxPort;
		private TextBox textBoxUsername;
		private TextBox textBoxPassword;
		private ToolTip toolTipProxyControl;

		public ProxyControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Host and port are checked only when the proxy box is ticked, and credentials only when
		/// both boxes are ticked. Each failing group adds one line to a single error box, and the
		/// method returns false. Example: proxy on, host "proxy", port "abc" parses to 0, so the
		/// host error line is shown.
		/// </summary>
		public bool ValidateSettings()
		{
			bool valid = true;
			string error = String.Empty;

			if (checkBoxUseProxy.Checked)
			{
				if (textBoxHost.Text.Length == 0)
				{
					valid = false;
				}

				int port = 0;

				// Text that does not parse or overflows int gives 0, which the check below rejects
				// in the same way as a negative port.
				try
				{
					port = Convert.ToInt32(textBoxPort.Text);
				}
				catch
				{
					port = 0;
				}

				if (port <= 0)
				{
					valid = false;
				}

				// Host and port problems share one message. The credential check below runs after
				// this test, so a credential failure never adds the host line.
				if (!valid)
				{
					error += "\r\n" + Resources.ProxyControlConfigMB_HostError;
				}
			}

			if ((checkBoxUseProxy.Checked) && (checkBoxUseProxyAuthenication.Checked))
			{
				if ((textBoxUsername.Text.Length == 0) || (textBoxPassword.Text.Length == 0))
				{
					valid = false;
					error += "\r\n" + Resources.ProxyControlConfigMB_AuthenticationError;
				}
			}

			if (!valid)
			{
				ZalmeliaMessageBox.Show(this, Resources.ProxyControlConfigMB_Title,
					Resources.ProxyControlConfigMB_Message + "\r\n" + error, ZalmeliaMessageBoxButtons.Ok, ZalmeliaMessageBoxIcon.Error);
			}

			return valid;
		}

		/// <summary>
		/// When validation fails nothing is written and the stored settings stay as they were. Text
		/// in disabled fields is still saved, such as credentials left in place after the
		/// authentication box was unticked.
		/// </summary>
		public void SaveSettings()
		{
			if (ValidateSettings())
			{
				CyveNix.UserSettings.Settings.UseProxy = checkBoxUseProxy.Checked;
				CyveNix.UserSettings.Settings.UseProxyAuthentication = checkBoxUseProxyAuthenication.Checked;
				if (textBoxHost.Text.Length > 0)
				{
					CyveNix.UserSettings.Settings.ProxyHost = textBoxHost.Text;
				}
				else
				{
					CyveNix.UserSettings.Settings.ProxyHost = null;
				}
				int port = 0;

				try
				{
					port = Convert.ToInt32(textBoxPort.Text);
				}
				catch
				{
					port = 0;
				}
				// A port of 0 or less leaves the stored ProxyPort unchanged. With the proxy on,
				// validation has already rejected that case, so this only matters when the proxy
				// is off.
				if (port > 0)
				{
					CyveNix.UserSettings.Settings.ProxyPort = port;
				}
				if (textBoxUsername.Text.Length > 0)
				{
					CyveNix.UserSettings.Settings.ProxyUser = textBoxUsername.Text;
				}
				else
				{
					CyveNix.UserSettings.Settings.ProxyUser = null;
				}
				if (textBoxPassword.Text.Length > 0)
				{
					CyveNix.UserSettings.Settings.ProxyPassword = textBoxPassword.Text;
				}
				else
				{
					CyveNix.UserSettings.Settings.ProxyPassword = null;
				}
				
				// This call comes after every field is assigned, so the proxy it applies reflects
				// the new values.
				CyveNix.UserSettings.Settings.SetWebServicesProxy();
			}
		}

		/// <summary>
		/// UpdateState is called at the end because setting Checked raises CheckedChanged only when
		/// the value actually changes.
		/// </summary>
		public void ReloadSettings()
		{
			checkBoxUseProxy.Checked = CyveNix.UserSettings.Settings.UseProxy;
			checkBoxUseProxyAuthenication.Checked = CyveNix.UserSettings.Settings.UseProxyAuthentication;
			if (CyveNix.UserSettings.Settings.ProxyHost != null)
			{
				textBoxHost.Text = CyveNix.UserSettings.Settings.ProxyHost;
			}
			else
			{
				textBoxHost.Text = String.Empty;
			}
			textBoxPort.Text = CyveNix.UserSettings.Settings.ProxyPort.ToString();
			if (CyveNix.UserSettings.Settings.ProxyUser != null)
			{
				textBoxUsername.Text = CyveNix.UserSettings.Settings.ProxyUser;
			}
			else
			{
				textBoxUsername.Text = String.Empty;
			}
			if (CyveNix.UserSettings.Settings.ProxyPassword != null)
			{
				textBoxPassword.Text = CyveNix.UserSettings.Settings.ProxyPassword;
			}
			else
			{
				textBoxPassword.Text = String.Empty;
			}
			UpdateState();
		}


		/// <summary>
		/// When the proxy is off, the authentication checkbox and the credential fields are
		/// disabled whatever the authentication box holds.
		/// </summary>
		private void UpdateState()
		{
			if (checkBoxUseProxy.Checked)
			{
				textBoxHost.Enabled = true;
				labelHost.Enabled = true;
				textBoxPort.Enabled = true;
				labelPort.Enabled = true;
				checkBoxUseProxyAuthenication.Enabled = true;

				if (checkBoxUseProxyAuthenication.Checked)
				{
					textBoxUsername.Enabled = true;
					labelUsername.Enabled = true;
					textBoxPassword.Enabled = true;
					labelPassword.Enabled = true;
				}
				else
				{
					textBoxUsername.Enabled = false;
					labelUsername.Enabled = false;
					textBoxPassword.Enabled = false;
					labelPassword.Enabled = false;
				}
			}
			else
			{
				textBoxHost.Enabled = false;
				labelHost.Enabled = false;
				textBoxPort.Enabled = false;
				labelPort.Enabled = false;
				checkBoxUseProxyAuthenication.Enabled = false;

				textBoxUsername.Enabled = false;
				labelUsername.Enabled = false;
				textBoxPassword.Enabled = false;
				labelPassword.Enabled = false;
			}
		}

		private void ProxyControl_Load(object sender, EventArgs e)
		{
			// In the designer the settings store is not read, so the form can open without it.
			if (!base.DesignMode)
			{
				ReloadSettings();
			}
		}

		private void checkBoxUseProxy_CheckedChanged(object sender, EventArgs e)
		{
			UpdateState();
		}

		private void checkBoxUseProxyAuthenication_CheckedChanged(object sender, EventArgs e)
		{
			UpdateState();
		}


		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProxyControl));
			this.checkBoxUseProxy = new System.Windows.Forms.CheckBox();
			this.checkBoxUseProxyAuthenication = new System.Windows.Forms.CheckBox();
			this.labelHost = new System.Windows.Forms.Label();
			this.labelPort = new System.Windows.Forms.Label();
			this.labelUsername = new System.Windows.Forms.Label();
			this.labelPassword = new System.Windows.Forms.Label();
			this.textBoxHost = new System.Windows.Forms.TextBox();
			this.textBoxPort = new System.Windows.Forms.TextBox();
			this.textBoxUsername = new System.Windows.Forms.TextBox();
			this.textBoxPassword = new System.Windows.Forms.TextBox();
			this.toolTipProxyControl = new ToolTip(this.components);
			this.SuspendLayout();
			//
			// checkBoxUseProxy
			//
			resources.ApplyResources(this.checkBoxUseProxy, "checkBoxUseProxy");
			this.checkBoxUseProxy.Name = "checkBoxUseProxy";
			this.toolTipProxyControl.SetToolTip(this.checkBoxUseProxy, resources.GetString("checkBoxUseProxy.ToolTip"));
			this.checkBoxUseProxy.UseVisualStyleBackColor = true;
			this.checkBoxUseProxy.CheckedChanged += new System.EventHandler(this.checkBoxUseProxy_CheckedChanged);
			//
			// checkBoxUseProxyAuthenication
			//
			resources.ApplyResources(this.checkBoxUseProxyAuthenication, "checkBoxUseProxyAuthenication");
			this.checkBoxUseProxyAuthenication.Name = "checkBoxUseProxyAuthenication";
			this.toolTipProxyControl.SetToolTip(this.checkBoxUseProxyAuthenication, resources.GetString("checkBoxUseProxyAuthenication.ToolTip"));
			this.checkBoxUseProxyAuthenication.UseVisualStyleBackColor = true;
			this.checkBoxUseProxyAuthenication.CheckedChanged += new System.EventHandler(this.checkBoxUseProxyAuthenication_CheckedChanged);
			//
			// labelHost
			//
			resources.ApplyResources(this.labelHost, "labelHost");
			this.labelHost.Name = "labelHost";
			//
			// labelPort
			//
			resources.ApplyResources(this.labelPort, "labelPort");
			this.labelPort.Name = "labelPort";
			//
			// labelUsername
			//
			resources.ApplyResources(this.labelUsername, "labelUsername");
			this.labelUsername.Name = "labelUsername";
			//
			// labelPassword
			//
			resources.ApplyResources(this.labelPassword, "labelPassword");
			this.labelPassword.Name = "labelPassword";
			//
			// textBoxHost
			//
			resources.ApplyResources(this.textBoxHost, "textBoxHost");
			this.textBoxHost.Name = "textBoxHost";
			this.toolTipProxyControl.SetToolTip(this.textBoxHost, resources.GetString("textBoxHost.ToolTip"));
			//
			// textBoxPort
			//
			resources.ApplyResources(this.textBoxPort, "textBoxPort");
			this.textBoxPort.Name = "textBoxPort";
			this.toolTipProxyControl.SetToolTip(this.textBoxPort, resources.GetString("textBoxPort.ToolTip"));
			//
			// textBoxUsername
			//
			resources.ApplyResources(this.textBoxUsername, "textBoxUsername");
			this.textBoxUsername.Name = "textBoxUsername";
			this.toolTipProxyControl.SetToolTip(this.textBoxUsername, resources.GetString("textBoxUsername.ToolTip"));
			//
			// textBoxPassword
			//
			resources.ApplyResources(this.textBoxPassword, "textBoxPassword");
			this.textBoxPassword.Name = "textBoxPassword";
			this.toolTipProxyControl.SetToolTip(this.textBoxPassword, resources.GetString("textBoxPassword.ToolTip"));
			this.textBoxPassword.UseSystemPasswordChar = true;
			//
			// ProxyControl
			//
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.textBoxPassword);
			this.Controls.Add(this.textBoxUsername);
			this.Controls.Add(this.textBoxPort);
			this.Controls.Add(this.textBoxHost);
			this.Controls.Add(this.labelPassword);
			this.Controls.Add(this.labelUsername);
			this.Controls.Add(this.labelPort);
			this.Controls.Add(this.labelHost);
			this.Controls.Add(this.checkBoxUseProxyAuthenication);
			this.Controls.Add(this.checkBoxUseProxy);
			this.Name = "ProxyControl";
			this.Load += new System.EventHandler(this.ProxyControl_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// The components container owns the tooltip, so it is disposed here.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}


	}
}
