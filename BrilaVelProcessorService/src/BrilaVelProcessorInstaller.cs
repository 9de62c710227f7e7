/*
 * Lets install tools find this installer, which adds the process and service installers set up in
 * InitializeComponent.
 */
using System.ComponentModel;
using System.Configuration.Install;

namespace BrilaVelProcessorService {
  [RunInstaller(true)]
  public partial class BrilaVelProcessorInstaller : Installer {
    public BrilaVelProcessorInstaller() {
      InitializeComponent();
    }
  }
}
