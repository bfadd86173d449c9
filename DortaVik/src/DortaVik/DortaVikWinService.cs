using System.ServiceProcess;
using System.ComponentModel;

namespace DortaVik
{
/// <summary>
/// Wraps the worker thread in a Windows service named "DortaVik".
/// </summary>
public class DortaVikWinService : System.ServiceProcess.ServiceBase
{
	private MainThread m_MainThread = null;
	private System.ComponentModel.Container components = null;

	public DortaVikWinService()
	{

		// This call is required by the Component Designer.
		InitializeComponent();

	}

	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if( disposing )
		{
			if(components != null)
			{
				components.Dispose();
			}
		}
		base.Dispose( disposing );
	}

	// The function is executed when a Start command is sent to the service
	// by the SCM or when the operating system starts (for a service that starts automatically).
	// It specifies actions to take when the service starts.

	protected override void OnStart(string[] args) 
	{
		// Asks the service control manager for 2*60*1000 = 120000 ms (two minutes) more before
		// start is judged to have failed, so a slow worker startup is not killed.
		try { this.RequestAdditionalTime( 2*60*1000 ); } catch (System.NotImplementedException) { } // not under mono-service
		m_MainThread = new MainThread();
		m_MainThread.StartMainThread();
	}

	protected override void OnStop()
	{
		// Requests another two minutes so the worker thread can shut down before the stop times
		// out.
		try { this.RequestAdditionalTime( 2*60*1000 ); } catch (System.NotImplementedException) { } // not under mono-service
		// Relies on OnStart having run first; m_MainThread stays null until then.
		m_MainThread.StopMainThread();
	}

	protected override void OnCustomCommand(int command) 
	{ 
		//This code performs no function 
	}

	#region Component Designer generated code
	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		// 
		// DortaVikWinService
		// 
		this.CanPauseAndContinue = true;
		this.ServiceName = "DortaVik";

	}
	#endregion
}
}
