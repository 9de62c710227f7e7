using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace BrilaVelProcessorService {
  partial class BrilaVelProcessorInstaller : Installer {
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private IContainer components = null;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      this.BrilaVelProcessorProcessInstaller = new ServiceProcessInstaller();
      this.BrilaVelProcessorServiceInstaller = new ServiceInstaller();
      // 
      // BrilaVelProcessorProcessInstaller
      // 
      this.BrilaVelProcessorProcessInstaller.Account = ServiceAccount.LocalSystem;
      this.BrilaVelProcessorProcessInstaller.Password = null;
      this.BrilaVelProcessorProcessInstaller.Username = null;
      // 
      // BrilaVelProcessorServiceInstaller
      // 
      this.BrilaVelProcessorServiceInstaller.DisplayName = "BrilaVel Processor";
      this.BrilaVelProcessorServiceInstaller.ServiceName = "BrilaVel Processor Service";
      this.BrilaVelProcessorServiceInstaller.StartType = ServiceStartMode.Automatic;
this.Installers.AddRange(new System.Configuration.Install.Installer[] {
this.BrilaVelProcessorProcessInstaller,
this.BrilaVelProcessorServiceInstaller});
}

    #endregion

    private ServiceProcessInstaller BrilaVelProcessorProcessInstaller;
    private ServiceInstaller BrilaVelProcessorServiceInstaller;
  }
}
