using System.Configuration.Install;
using System.Configuration;
using System.ComponentModel;
using System.ServiceProcess;
using System.Management;

namespace DortaVik {
    /// <summary>
    /// Summary description for ProjectInstaller.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer {
        #region required

        private System.ServiceProcess.ServiceProcessInstaller zalmeliaServiceProcessInstaller;
        private System.ServiceProcess.ServiceInstaller zalmeliaServiceInstaller;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

		public ProjectInstaller()
		{
            // If InitializeComponent throws, the caller never receives this object and cannot
            // dispose it, so the finally block releases it here.
            bool done = false;
            try {
                InitializeComponent();
                done = true;
            }
            finally {
                if (!done)
                    base.Dispose(true);
            }
        }
        #endregion required

        private void ugly_csc_dispose()
        {
            if (components != null)
                components.Dispose();
        }

        /// <summary>
        /// The service installer needs a ServiceProcessInstaller in the same Installers collection,
        /// so both are added together. The ServiceName set here must match the name the service
        /// itself runs under.
        /// </summary>
        private void InitializeComponent()
        {
            this.zalmeliaServiceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.zalmeliaServiceInstaller = new System.ServiceProcess.ServiceInstaller();

            // 
            // zalmeliaServiceProcessInstaller
            // 
            this.zalmeliaServiceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.zalmeliaServiceProcessInstaller.Password = null;
            this.zalmeliaServiceProcessInstaller.Username = null;
            // 
            // zalmeliaServiceInstaller
            // 
            this.zalmeliaServiceInstaller.Description = "Zalmelia Backup service for locked file backup";
            this.zalmeliaServiceInstaller.DisplayName = "Zalmelia Backup";
            this.zalmeliaServiceInstaller.ServiceName = "DortaVik";
            this.zalmeliaServiceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
                                                                                      this.zalmeliaServiceProcessInstaller,
                                                                                      this.zalmeliaServiceInstaller});
        }

        /// <summary>
        /// Contained objects are touched only on an explicit dispose, and base.Dispose always runs,
        /// even if the local cleanup throws.
        /// </summary>
        protected override void Dispose(bool explicitlyInvokedInsteadOfFinalizer)
        {
            if (explicitlyInvokedInsteadOfFinalizer) {
                try 
                {
                    ugly_csc_dispose();
                } // try
                finally // Call base class dispose even if our dispose fails
                {
                    base.Dispose(true);
                }
            } // if explicitlyInvokedInsteadOfFinalizer
            else 
            {
                // If we get here, the caller is the finalizer, we cannot look at contained
                // objects, but just call our base class dispose to clean up the few components
                // created in our base class.
                base.Dispose(false);
            } // if explicitlyInvokedInsteadOfFinalizer
        }

    }
}
