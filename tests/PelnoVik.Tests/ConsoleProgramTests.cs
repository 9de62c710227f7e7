/*
 * Tests run the built BrilaVelProcessorDebug console program under Mono against a StandIn vendor
 * process, each time in a fresh copy of the build output with a generated .cnf settings file.
 * install copies the output folder and writes settings that point the program at the StandIn's
 * SOAP and HTTP URLs, with each test's own settings appended. run then starts the program and
 * returns what it printed, which the assertions use as their failure message. After a run, tests
 * check what the StandIn recorded and which files the program left in the data, app and cache
 * folders. The StandIn must be running, and any library to be served copied into its dllFolder,
 * before run is called.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using Microsoft.CSharp;
using VendorStandIn;
using Xunit;

namespace PelnoVik.Tests
{
    /// <summary>
    /// Runs the built console program as a process in a temporary copy of its output folder.
    /// </summary>
    public class ConsoleProgramTests
    {
        /// <summary>
        /// string.Format fills {0} with the assessment number. There is one ValidPartType part and
        /// one OtherPartType part, so the tests' check for a single imported line named Bonnet
        /// shows that only the first kind is sent.
        /// </summary>
        const string assessment = @"<Assessment xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""><AssessmentNumber>{0}</AssessmentNumber>
<Model xsi:type=""FullModelType""><ManufacturerName>Honda</ManufacturerName><ModelName>Jazz</ModelName><vehRegNo>XY1</vehRegNo></Model>
<Part xsi:type=""ValidPartType""><DescriptionText>Bonnet</DescriptionText><GuideNumber>1</GuideNumber><Amount>300</Amount></Part>
<Part xsi:type=""OtherPartType""><DescriptionText>Skipped</DescriptionText></Part></Assessment>";

        static string output()
        {
            // The debug console build under the checkout root; tests copy files from it but never
            // write into it.
            return Path.Combine(TestFolder.root(), "BrilaVelProcessorDebug", "bin", "Debug", "net48");
        }

        /// <summary>
        /// Returns the app folder it was given, so a caller can install and keep the path in one
        /// statement.
        /// </summary>
        static string install(string app, StandIn standIn, string settings)
        {
            TestFolder.copyFolder(output(), app);
            // The extra settings are appended after the defaults, so each extra setting must end
            // in "\n" to keep it on its own line. Updater.url is the StandIn HTTP URL with getDLL
            // appended.
            File.WriteAllText(Path.Combine(app, "BrilaVelProcessorDebug.cnf"),
                "# test settings\nBrilavel.soapUrl=" + standIn.soapUrl + "\nUpdater.url=" + standIn.httpUrl + "getDLL\nDebug.stream=8\nDebug.errorLevel=31\n" + settings);
            return app;
        }

        static string run(string app)
        {
            // The working directory is the app folder, so relative paths the program writes, such
            // as the ran-7.09 mark, land there. The program gets no command-line arguments.
            return TestFolder.mono(app, Path.Combine(app, "BrilaVelProcessorDebug.exe"), "");
        }

        /// <summary>
        /// A data folder as a fresh install has it: the archive folder, and with one quote the
        /// autosave folder, are not there yet.
        /// </summary>
        static string xmlFolder(params string[] quotes)
        {
            // quotes must hold at least one number or quotes[0] throws. A second number goes to
            // autosave/b.xml, and any numbers after the second are ignored.
            string folder = TestFolder.create();
            File.WriteAllText(Path.Combine(folder, "a.xml"), string.Format(assessment, quotes[0]));
            if (quotes.Length > 1)
            {
                Directory.CreateDirectory(Path.Combine(folder, "autosave"));
                File.WriteAllText(Path.Combine(folder, "autosave", "b.xml"), string.Format(assessment, quotes[1]));
            }
            return folder;
        }

        [Fact]
        public void OnePassSendsXmlAssessmentsAndArchivesThem()
        {
            // Quote 501 sits in the top-level folder and 502 in autosave, so the assertions
            // require the program to read both places.
            string data = xmlFolder("501", "502");
            StandInData vendor = new StandInData();
            // The served config's ConfigPath is the data folder, so the program finds its
            // assessments through the vendor config and not through local settings.
            vendor.clients["xml-pass"] = StandIn.client("9", data);
            using (StandIn standIn = new StandIn(vendor))
            {
                // Serves the same library version the program already has, so the updater has
                // nothing newer to install.
                File.Copy(Path.Combine(output(), "PelnoVik7.08.dll"), Path.Combine(standIn.dllFolder, "PelnoVik7.08.dll"));
                string program = TestFolder.create();
                string app = install(Path.Combine(program, "app"), standIn, "Brilavel.clientHash=xml-pass\n");
                // Moves the settings file one level above the app folder, next to BrilaVel.ver.
                // The expected localAppVersion "XML|v7.08.1" is built from that file's "7.08.1".
                File.Move(Path.Combine(app, "BrilaVelProcessorDebug.cnf"), Path.Combine(program, "BrilaVelProcessorDebug.cnf"));
                File.WriteAllText(Path.Combine(program, "BrilaVel.ver"), "7.08.1");

                string log = run(app);

                StandInReceived received = standIn.received();
                // Passing the log as the message makes a failure print the program's output.
                Assert.True(received.imports.Count == 2, log);
                Assert.Equal(new[] { "501", "502" }, received.imports.Select(i => i.header.QuoteNo).OrderBy(q => q));
                Assert.All(received.imports, i => Assert.Equal("XML|v7.08.1", i.header.localAppVersion));
                Assert.All(received.imports, i => Assert.Equal("Bonnet", i.lines.Single().Description));
                // The archive folder did not exist before the run, and afterwards it holds both
                // files, including the one taken from autosave.
                Assert.Equal(new[] { "a.xml", "b.xml" }, Directory.GetFiles(Path.Combine(data, "archive")).Select(Path.GetFileName).OrderBy(f => f));
                Assert.Empty(Directory.GetFiles(data, "*.xml"));
            }
        }

        [Fact]
        public void ConfigCacheIsUsedWhileFreshElseFetchedAndWrittenOnAndBadConfigDropsTheUser()
        {
            // The two folders hold different quote numbers, so the ConfigPath written to each
            // cache file shows whether the cached or the served config was used.
            string cached = xmlFolder("601");
            string served = xmlFolder("602");
            StandInData vendor = new StandInData();
            foreach (string hash in new[] { "fresh", "stale", "unreadable" })
                vendor.clients[hash] = StandIn.client("9", served);
            // This client's config ID is not a number, so only three of the four hashes are
            // expected to count as valid users.
            vendor.clients["bad"] = StandIn.client("not a number", served);
            using (StandIn standIn = new StandIn(vendor))
            {
                File.Copy(Path.Combine(output(), "PelnoVik7.08.dll"), Path.Combine(standIn.dllFolder, "PelnoVik7.08.dll"));
                string app = install(TestFolder.create(), standIn,
                    "Brilavel.clientHash1=fresh\nBrilavel.clientHash2=stale\nBrilavel.clientHash3=unreadable\nBrilavel.clientHash4=bad\n");
                // Cache file template; {0} is File.lastUpdated, written as dd/MM/yy HH:mm:ss.
                string cache = "File.lastUpdated={0}\nConfig.ConfigID=9\nConfig.ConfigPath=" + cached + "\nConfig.ConfigPeakStart=08:00\nConfig.ConfigPeakEnd=17:00\n" +
                    "Config.ConfigIntervalOff=60\nConfig.ConfigIntervalPeak=10\nConfig.setting4=10\n";
                // The fresh cache is 50 minutes old and the stale one 70. The assertions expect
                // the first to be kept and the second fetched again, so the cut-off lies between
                // those ages.
                File.WriteAllText(Path.Combine(app, "fresh.cnf"), string.Format(cache, DateTime.Now.AddMinutes(-50).ToString("dd/MM/yy HH:mm:ss")));
                File.WriteAllText(Path.Combine(app, "stale.cnf"), string.Format(cache, DateTime.Now.AddMinutes(-70).ToString("dd/MM/yy HH:mm:ss")));
                // A lastUpdated value that cannot be read as a date is expected to be handled like
                // a stale one: fetched again and written over.
                File.WriteAllText(Path.Combine(app, "unreadable.cnf"), string.Format(cache, "yesterday"));
                // The runner interval starts at 60, so a rewrite to 10 can only come from the
                // config's peak interval.
                File.WriteAllText(Path.Combine(app, "ServiceRunner.cnf"), "Application.program1=runner\nrunner.exec=BrilaVelProcessorDebug.exe\nrunner.everyNSeconds=60\n");

                string log = run(app);

                Assert.Contains("Found '3' valid users", log);
                Assert.Contains("Config.ConfigPath=" + cached, File.ReadAllText(Path.Combine(app, "fresh.cnf")));
                Assert.Contains("Config.ConfigPath=" + served, File.ReadAllText(Path.Combine(app, "stale.cnf")));
                Assert.Contains("Config.ConfigPath=" + served, File.ReadAllText(Path.Combine(app, "unreadable.cnf")));
                // 601 can only come from the cached folder, read through the fresh user. 602 comes
                // from the served folder, and although two users point there it is expected
                // exactly once.
                Assert.Equal(new[] { "601", "602" }, standIn.received().imports.Select(i => i.header.QuoteNo).OrderBy(q => q));
                // Both bounds are exclusive, so a run at exactly 08:00 or 17:00 expects the
                // off-peak value 60.
                bool peak = DateTime.Now.TimeOfDay > TimeSpan.FromHours(8) && DateTime.Now.TimeOfDay < TimeSpan.FromHours(17);
                Assert.Contains("runner.everyNSeconds=" + (peak ? "10" : "60"), File.ReadAllLines(Path.Combine(app, "ServiceRunner.cnf")));
            }
        }

        /// <summary>
        /// A PelnoVik of a later version that only leaves a mark when its pass runs. It is built as
        /// PelnoVik.dll, as a real build is, so its assembly name is that of the loaded PelnoVik.
        /// </summary>
        static void compileLaterVersion(string path)
        {
            // Built in its own temporary folder under the name PelnoVik.dll, then copied to the
            // versioned name the caller gives.
            string built = Path.Combine(TestFolder.create(), "PelnoVik.dll");
            CompilerParameters parameters = new CompilerParameters(new[] { "System.dll" }, built);
            // getVersion returns "7.09". processSingle writes the empty file ran-7.09 relative to
            // the working directory, which run sets to the app folder.
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters,
                "namespace PelnoVik { public class BrilaVelProcessorMain { public static string getVersion() { return \"7.09\"; }" +
                " public void processSingle() { System.IO.File.WriteAllText(\"ran-7.09\", \"\"); } } }");
            // An empty Errors collection means the source compiled and the output file exists to
            // copy.
            Assert.Empty(results.Errors);
            File.Copy(built, path);
        }

        [Fact]
        public void UpdaterWritesTheNewerServedDllAndTheNewestRuns()
        {
            // The StandIn has no clients, so this test covers only the updater and the choice of
            // library.
            using (StandIn standIn = new StandIn(new StandInData()))
            {
                compileLaterVersion(Path.Combine(standIn.dllFolder, "PelnoVik7.09.dll"));
                // With the in-memory option off, the downloaded library is expected to be written
                // into the app folder.
                string app = install(TestFolder.create(), standIn, "Updater.useInMemoryDLL=false\n");
                // Adds another library file beside PelnoVik.dll, so the highest version is chosen
                // from several local files.
                File.Copy(Path.Combine(app, "PelnoVik.dll"), Path.Combine(app, "PelnoVik-old.dll"));

                string log = run(app);

                Assert.True(File.Exists(Path.Combine(app, "PelnoVik7.09.dll")), log);
                // Only the last "Found max DLL" line counts, and it must name the served 7.09
                // file.
                Assert.Contains("PelnoVik7.09.dll", log.Split('\n').Last(l => l.Contains("Found max DLL")));
                Assert.True(File.Exists(Path.Combine(app, "ran-7.09")), log);

                // Removes the first run's mark and written library so the second run starts from
                // the same files as the first.
                File.Delete(Path.Combine(app, "ran-7.09"));
                File.Delete(Path.Combine(app, "PelnoVik7.09.dll"));
                // With the in-memory option on, the second run must still run 7.09 (the mark
                // appears) without writing its file to disk (checked below).
                File.WriteAllText(Path.Combine(app, "BrilaVelProcessorDebug.cnf"), File.ReadAllText(Path.Combine(app, "BrilaVelProcessorDebug.cnf")).Replace("useInMemoryDLL=false", "useInMemoryDLL=true"));
                log = run(app);

                Assert.True(File.Exists(Path.Combine(app, "ran-7.09")), log);
                Assert.False(File.Exists(Path.Combine(app, "PelnoVik7.09.dll")), log);

                // With the update server down, the newest local library still runs.
                File.WriteAllText(Path.Combine(app, "BrilaVelProcessorDebug.cnf"), File.ReadAllText(Path.Combine(app, "BrilaVelProcessorDebug.cnf"))
                    .Replace("useInMemoryDLL=true", "useInMemoryDLL=false").Replace(standIn.httpUrl, "http://127.0.0.1:" + TestFolder.freePort() + "/"));
                // freePort's listener is already stopped, so nothing answers on that port and the
                // update request fails to connect.
                log = run(app);

                Assert.Contains("Starting Brilavel Generic Processor", log);
            }
        }
    }
}
