/*
 * Tests for the service host. One runs BrilaVelProcessorService under mono-service with its own
 * StandIn for about nine seconds, then reads the service's log. It sets up two clients, one whose
 * flagged quote imports and one whose assessment fails on every pass. It then checks how many
 * passes ran, that each pass logged a handled crash, and that SIGTERM ends the process. The other
 * test only reads the installer's settings.
 */
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using BrilaVelProcessorService;
using VendorStandIn;
using Xunit;

namespace PelnoVik.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void ServiceMakesAPassEveryTwoSecondsLogsFailuresAndStopsOnSigterm()
        {
            StandInData vendor = new StandInData();
            // Client "8" reads a database from VQSIGENTests. Its flagged quote 123 is expected to
            // arrive as "0000123".
            StandInClient quotes = StandIn.client("8", VQSIGENTests.createDatabase());
            quotes.flagged.Add("123");
            vendor.clients["svc-quotes"] = quotes;
            // Its quote has a Model with no type, so every pass fails on it; the archive already
            // holds a file of that name, so the quote stays in place.
            string broken = TestFolder.create();
            Directory.CreateDirectory(Path.Combine(broken, "archive"));
            foreach (string folder in new[] { broken, Path.Combine(broken, "archive") })
                File.WriteAllText(Path.Combine(folder, "bad.xml"), "<Assessment><AssessmentNumber>9</AssessmentNumber><Model/></Assessment>");
            vendor.clients["svc-broken"] = StandIn.client("9", broken);
            using (StandIn standIn = new StandIn(vendor))
            {
                string service = TestFolder.create();
                TestFolder.copyFolder(Path.Combine(TestFolder.root(), "BrilaVelProcessorService", "bin", "Debug", "net48"), service);
                File.WriteAllText(Path.Combine(service, "BrilaVelProcessorService.cnf"), "Brilavel.soapUrl=" + standIn.soapUrl +
                    "\nBrilavel.clientHash1=svc-quotes\nBrilavel.clientHash2=svc-broken\nDebug.stream=1\nDebug.errorLevel=31\n");
                string lockFile = Path.Combine(service, "service.lock");
                // -l names the lock file that holds the service's process id, and -d sets its
                // working directory. The test waits only for the launcher, then finds the service
                // through that id.
                ProcessStartInfo start = new ProcessStartInfo("mono-service", "-l:" + lockFile + " -d:" + service + " BrilaVelProcessorService.exe");
                start.UseShellExecute = false;
                start.EnvironmentVariables["MONO_IOMAP"] = "all";
                Process.Start(start).WaitForExit();

                // At one pass every two seconds, nine seconds should give about four passes; the
                // asserted range of 3 to 6 leaves room for startup time.
                Thread.Sleep(9000);
                string pid = File.ReadAllText(lockFile).Trim();
                Process.Start("kill", "-TERM " + pid).WaitForExit();
                // Polls /proc for up to 100 × 100 ms, ten seconds in all, for the process to end
                // after SIGTERM.
                for (int i = 0; i < 100 && Directory.Exists("/proc/" + pid); i++)
                    Thread.Sleep(100);

                Assert.False(Directory.Exists("/proc/" + pid));
                string[] log = File.ReadAllLines(Path.Combine(service, "BrilaVelProcessorService.log"));
                int passes = log.Count(l => l.Contains("Starting Brilavel Generic Processor"));
                Assert.InRange(passes, 3, 6);
                // Each pass is expected to log one handled crash, which comes from the broken
                // client's quote.
                Assert.Equal(passes, log.Count(l => l.Contains("BrilaVel Processor Crashed It was handled correctly")));
                // The good quote is expected exactly once, even though several passes ran.
                Assert.Equal(new[] { "0000123" }, standIn.received().imports.Select(i => i.header.QuoteNo));
            }
        }

        [Fact]
        public void InstallerRegistersAnAutomaticLocalSystemService()
        {
            // Building the installer registers nothing with the system; the test only reads its
            // Installers collection.
            Installer installer = new BrilaVelProcessorInstaller();

            ServiceProcessInstaller process = installer.Installers.OfType<ServiceProcessInstaller>().Single();
            ServiceInstaller service = installer.Installers.OfType<ServiceInstaller>().Single();
            Assert.Equal(ServiceAccount.LocalSystem, process.Account);
            Assert.Equal(new[] { "BrilaVel Processor Service", "BrilaVel Processor" }, new[] { service.ServiceName, service.DisplayName });
            Assert.Equal(ServiceStartMode.Automatic, service.StartType);
        }
    }
}
