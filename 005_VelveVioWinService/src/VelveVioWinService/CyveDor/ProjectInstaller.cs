/*
 * Registers the service with Windows when the assembly is run through the installer tools: it runs
 * under LocalService, starts automatically with a delay, and is named CyveDor. When installation
 * finishes, it asks Windows to start the service named by Singleton.RichCopyServiceName.
 */
using System.Configuration.Install;
using System.ServiceProcess;
using System.ComponentModel;

using VelveVio.Common;

namespace CyveDor
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
        private System.ServiceProcess.ServiceInstaller serviceInstaller1;
        private System.ComponentModel.IContainer components = null;
        public ProjectInstaller()
        {
            InitializeComponent();
        }
        private void serviceInstaller1_AfterInstall(object sender, InstallEventArgs e)
        {
            // Start only sends the start request and does not wait for the service to reach the
            // running state. The using block then disposes the controller.
            using (System.ServiceProcess.ServiceController scVelveVio = new System.ServiceProcess.ServiceController(VelveVio.Common.Singleton.RichCopyServiceName))
                scVelveVio.Start();
        }
        protected override void Dispose(bool disposing)
        {
            if ((disposing && (components != null)))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
            this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalService;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            this.serviceInstaller1.DelayedAutoStart = true;
            this.serviceInstaller1.Description = "VelveVio Service";
            this.serviceInstaller1.DisplayName = "VelveVio Service";
            this.serviceInstaller1.ServiceName = "CyveDor";
            this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            this.serviceInstaller1.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.serviceInstaller1_AfterInstall);
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller1,
            this.serviceInstaller1});
        }
    }
}
