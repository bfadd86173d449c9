/*
 * A base UserControl for wizard pages. It stores per-page settings (progress label text, help
 * topic, button states and an enabled flag) and raises events that a hosting wizard can subscribe
 * to. Through these events a page can ask the host to change its buttons, enable or disable
 * another page by name, move next, abort with a dialog result or change the finish text. Derived
 * pages override the virtual hooks to allow or refuse navigation and to react to activation and
 * closing. Every raising helper checks for subscribers first, so with no host attached these calls
 * do nothing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CyveNix;

namespace WelteLix
{
	/// <summary>
	/// Summary description for ZalmeliaBaseWizardPage.
	/// </summary>
	public class ZalmeliaBaseWizardPage : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		[Browsable(false)]
		public event WizardButtonStatesEventHandler WizardButtonStatesChanged;
		[Browsable(false)]
		public event WizardPageStateEventHandler WizardPageStateChangeRequest;
		[Browsable(false)]
		public event WizardAbortEventHandler WizardAbortRequested;
		[Browsable(false)]
		public event WizardFinishTextEventHandler WizardFinishText;
		[Browsable(false)]
		public event WizardNextEventHandler WizardNext;
		
		private string _progressLabelText;
		private HelpTopic _helpTopic;
		private WizardButtonStates _buttonStates;
		private bool _pageEnabled;
		
		public ZalmeliaBaseWizardPage()
		{
			InitializeComponent();

			// This goes through the setter. No handler can be attached while the constructor runs,
			// so even if None differs from the field's default, no handler receives the change
			// event.
			ButtonStates = WizardButtonStates.None;
			PageEnabled = true;
		}

		#region "Component Designer generated code"

		private void InitializeComponent() 
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZalmeliaBaseWizardPage));
			this.SuspendLayout();
			// 
			// ZalmeliaBaseWizardPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Name = "ZalmeliaBaseWizardPage";
			this.ResumeLayout(false);
		}
		#endregion

		#region "Base Class Overrides" 

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);

			//used to be able to see the bounds of the user control in the design environment
			if (DesignMode)
			{
				// These guides are drawn only at design time. On a 400x300 control, the red lines
				// fall at x=28 and x=372, and the rectangle starts at (9,9) with size 382x282.
				int buffer = 9;	// stay the same distance from the border, unless the page needs to change
				int sideMsgLine_Start = 28;  // stay the same distance from the border, unless the page needs to change

				using (Pen p = new Pen(Color.Red))
				{
					// Draw sideMessageLine
					e.Graphics.DrawLine(p, sideMsgLine_Start, 0, sideMsgLine_Start, this.Height);

					// Draw sideMessageLine on the right
					e.Graphics.DrawLine(p, this.Width - sideMsgLine_Start, 0, this.Width - sideMsgLine_Start, this.Height);

					e.Graphics.DrawRectangle(p, buffer, buffer,
						this.Width - 2*buffer, this.Height - 2*buffer);
				}
			}
		}

		#endregion
		
		#region "Properties" 
		
		[Description("The text displayed to indicate the user's progress through a wizard for this page")]
		[Category("Appearance")]
		public string ProgressLabelText
		{
			get
			{
				return _progressLabelText;
			}
			set
			{
				_progressLabelText = value;
			}
		}
	
		[Description("The HelpTopic displayed when a user clicks Online Help while this page is active")]
		[Category("Behavior")]
		public HelpTopic HelpTopic
		{
			get
			{
				return _helpTopic;
			}
			set
			{
				_helpTopic = value;
			}
		}
	
		[Browsable(false)]
		public WizardButtonStates ButtonStates
		{
			get
			{
				return _buttonStates;
			}
			set
			{
				//only fire event if there's an actual change
				if (_buttonStates != value)
				{
					_buttonStates = value;
					OnWizardButtonStates(); 
				}
			}
		}
		
		[Browsable(false)]
		public bool PageEnabled
		{
			get
			{
				return _pageEnabled;
			}
			set
			{
				// Unlike ButtonStates, changing this flag raises no event.
				_pageEnabled = value;
			}
		}
		
		#endregion

		#region "Methods"

		/// <summary>
		/// By default, navigation is allowed in both directions, and activation and closing do
		/// nothing. Derived pages override these hooks.
		/// </summary>
		public virtual bool AllowNextNavigation() { return true; }
		public virtual bool AllowBackNavigation() { return true; }
		public virtual void PageActivated() {}
		public virtual void WizardClosing() {}

		protected void OnWizardButtonStates()
		{
			if (WizardButtonStatesChanged != null)
			{
				// The args carry the new value, because the setter assigns the field before
				// calling this method.
				WizardButtonStatesChanged(this, new WizardButtonStatesEventArgs(ButtonStates));
			}
		}
	
		protected void OnWizardPageStateChangeRequest(string name, bool enabled)
		{
			if (WizardPageStateChangeRequest != null)
			{
				WizardPageStateChangeRequest(this, new WizardPageStateEventArgs(name, enabled));
			}
		}
		
		protected void NextPage()
		{
			if (WizardNext != null)
			{
				WizardNext(this, System.EventArgs.Empty);
			}
		}
		
		protected void AbortWizard(DialogResult dialogResult)
		{
			if (WizardAbortRequested != null)
			{
				WizardAbortRequested(this, new WizardAbortEventArgs(dialogResult));
			}
		}
		
		protected void EnableWizardPage(string pageName)
		{
			// The boolean distinguishes enable from disable. The host must resolve the page name.
			OnWizardPageStateChangeRequest(pageName, true);
		}
		
		protected void DisableWizardPage(string pageName)
		{
			OnWizardPageStateChangeRequest(pageName, false);
		}
		
		protected void SetFinishButtonText(string text)
		{
			if (WizardFinishText != null)
			{
				WizardFinishText(this, new WizardFinishTextEventArgs(text));
			}
		}
		
		#endregion
		
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Owned components are released only on an explicit Dispose, when disposing is true.
			// The base class is disposed in both paths.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
	}
}
