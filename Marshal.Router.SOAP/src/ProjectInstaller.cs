/*
 * An installer found by installation tools through RunInstaller(true). It registers the service as
 * MarshalSOAPRouter, with its display name and description, running under the LocalSystem account.
 */
using System.ServiceProcess;
using System.Configuration.Install;
using System.ComponentModel;

namespace Marshal.Router.SOAP
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components;
        private ServiceProcessInstaller serviceProcessInstaller1;
        private ServiceInstaller serviceInstaller1;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new ServiceProcessInstaller();
            this.serviceInstaller1 = new ServiceInstaller();
            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            // 
            // serviceInstaller1
            // 
            this.serviceInstaller1.Description = "Service for routing Marshal to SOAP webservices";
            this.serviceInstaller1.DisplayName = "Marshal SOAP Router";
            this.serviceInstaller1.ServiceName = "MarshalSOAPRouter";
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new Installer[] {
                this.serviceProcessInstaller1,
                this.serviceInstaller1});
        }
    }
}
