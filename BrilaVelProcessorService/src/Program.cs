using System.ServiceProcess;

namespace BrilaVelProcessorService {
  internal static class Program {
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    private static void Main() {
      ServiceBase[] ServicesToRun;
      ServicesToRun = new ServiceBase[]
{
new BrilaVelProcessorService()
};
      // Blocks until every service in the array has stopped.
      ServiceBase.Run(ServicesToRun);
    }
  }
}
