/*
 * Exercises the PelnoVik.Tools helpers against real local services and the machine itself: an SMTP
 * server script and a pyftpdlib FTP server, both started through python3, plus the logger, pipe,
 * timers, registry, mutex, storage and the pure gzip, hash and JSON functions. The python helper
 * starts a server and polls its port, so each networked test goes on only once the socket accepts
 * connections, and each of those tests kills its server in a finally block. Config is shared
 * static state: the FTP test sets keys before it constructs FTP objects and removes useCompression
 * afterwards, so later tests see the default again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using PelnoVik.Processor;
using PelnoVik.Tools;
using PelnoVik.Tools.Annotations;
using Xunit;

namespace PelnoVik.Tests
{
    public class ToolsTests
    {
        /// <summary>
        /// A server from Debian's packages, run with the machine's python3 until the test ends.
        /// </summary>
        static Process python(string arguments, int port)
        {
            ProcessStartInfo info = new ProcessStartInfo("/usr/bin/python3", arguments);
            // Redirecting the server's output streams requires UseShellExecute to be false.
            info.UseShellExecute = false;
            info.RedirectStandardError = true;
            info.RedirectStandardOutput = true;
            Process process = Process.Start(info);
            // Polls up to 100 times at 100 ms, about ten seconds; the first successful connect
            // ends the loop, and if none succeeds the process is still returned and the test fails
            // at its first network call.
            for (int i = 0; i < 100; i++)
            {
                // The connection is closed at once, because it only probes whether the server is
                // listening.
                try { new System.Net.Sockets.TcpClient("127.0.0.1", port).Close(); break; }
                catch (Exception) { Thread.Sleep(100); }
            }
            return process;
        }

        [Fact]
        public void EmailSendsWithStartTlsAndAttachmentsOrReportsFailure()
        {
            int port = TestFolder.freePort();
            string mailbox = Path.Combine(TestFolder.create(), "mail");
            string script = Path.Combine(TestFolder.root(), "tests", "PelnoVik.Tests", "smtp_server.py");
            // Passed in this order: port, certificate, key path, mailbox folder, user and
            // password.
            Process server = python(script + " " + port + " /usr/local/share/ca-certificates/pelnovik-test-smtp.crt" +
                " /etc/ssl/private/pelnovik-test-smtp.key " + mailbox + " shop secret", port);
            try
            {
                // Email keeps these settings, and both sends plus the final failing send use them.
                Email.setup("localhost", port.ToString(), "shop", "secret", "shop@example.test");

                Assert.True(Email.Send("office@example.test", "Quote 12", "Sent today"));
                Assert.True(Email.SendWithAttachments("office@example.test", "Orders", "See file", new Dictionary<string, string> { { "orders.csv", "po,qty\n1,2" } }));

                // Delivered messages are read as files from the mailbox's "new" folder.
                string[] mails = Directory.GetFiles(Path.Combine(mailbox, "new")).Select(File.ReadAllText).ToArray();
                Assert.Contains(mails, m => m.Contains("Subject: Quote 12") && m.Contains("Sent today"));
                string attached = mails.Single(m => m.Contains("Subject: Orders"));
                Assert.Contains("orders.csv", attached);
                // The 10-byte CSV encodes to 16 Base64 characters, and the first 12 cover exactly
                // 9 bytes with no padding, so this prefix matches no matter how the last group or
                // any line wrapping is written.
                Assert.Contains(Convert.ToBase64String(Encoding.UTF8.GetBytes("po,qty\n1,2")).Substring(0, 12), attached);
            }
            finally
            {
                // Killing the server in finally stops it even when an assertion above fails.
                server.Kill();
            }
            // Once the server is gone nothing listens on the port, so a failed send is reported as
            // false rather than thrown.
            Assert.False(Email.Send("office@example.test", "Nobody listens", "Lost"));
        }

        [Fact]
        public void FtpUploadsWithAndWithoutCompressionAndWritesTheManifest()
        {
            int port = TestFolder.freePort();
            string root = TestFolder.create();
            Process server = python("-m pyftpdlib -i 127.0.0.1 -p " + port + " -w -d " + root + " -u shop -P secret", port);
            try
            {
                string folder = TestFolder.create();
                string file = Path.Combine(folder, "quotes.txt");
                // 200 repeated lines give a file with well-compressible content.
                File.WriteAllText(file, string.Join("\n", Enumerable.Repeat("quote line", 200)));
                Config.set("FTP", "server", "127.0.0.1");
                Config.set("FTP", "port", port.ToString());
                Config.set("FTP", "username", "shop");
                Config.set("FTP", "password", "secret");
                // Constructed before useCompression is set to false, so this instance uses the
                // default, which compresses; the FTP settings are read when an instance is
                // constructed.
                FTP compressed = new FTP();
                Config.set("FTP", "useCompression", false);
                FTP plain = new FTP();

                Assert.True(compressed.uploadFile("remote.txt", file));
                Assert.True(plain.uploadFile("plain.txt", file));
                // Written from the compressing instance, so the manifest below has a single entry,
                // for remote.txt.csgz.
                compressed.writeManifest(Path.Combine(folder, "manifest"));

                GZip.decompressFile(Path.Combine(root, "remote.txt.csgz"), Path.Combine(folder, "back.txt"));
                Assert.Equal(File.ReadAllText(file), File.ReadAllText(Path.Combine(folder, "back.txt")));
                Assert.Equal(File.ReadAllText(file), File.ReadAllText(Path.Combine(root, "plain.txt")));
                // The local .csgz made for the upload is gone once the upload finishes.
                Assert.False(File.Exists(file + ".csgz"));
                string[] manifest = File.ReadAllLines(Path.Combine(folder, "manifest"));
                // The manifest line is the remote name, the remote compressed size, a 1, and the
                // original local size, separated by "|".
                Assert.Equal("remote.txt.csgz|" + new FileInfo(Path.Combine(root, "remote.txt.csgz")).Length + "|1|" + new FileInfo(file).Length, manifest.Single());
            }
            finally
            {
                server.Kill();
                // Removing the key restores the default for other tests that share Config.
                Config.remove("FTP", "useCompression");
            }
        }

        [Fact]
        public void ImageCompressorShrinksLargeImagesToBase64Jpeg()
        {
            string file = Path.Combine(TestFolder.create(), "big.jpg");
            using (Bitmap bitmap = new Bitmap(800, 500))
                bitmap.Save(file, ImageFormat.Jpeg);

            byte[] jpeg = Convert.FromBase64String(ImageCompressor.compressImageToString(file));

            using (Image image = Image.FromStream(new MemoryStream(jpeg)))
            {
                Assert.Equal(ImageFormat.Jpeg, image.RawFormat);
                // The 800x500 source comes back at 400x250, half in each dimension, so the aspect
                // ratio is kept.
                Assert.Equal(new[] { 400, 250 }, new[] { image.Width, image.Height });
            }
        }

        [Fact]
        public void HashesCompressionAndJson()
        {
            byte[] text = Encoding.UTF8.GetBytes("quote 123 quote 123 quote 123");
            Assert.Equal(text, GZip.decompress(GZip.compress(text)));
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", MD5.getMD5Hash("abc"));
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", SHA.sha1("abc"));
            // Encoding is compact, with no spaces.
            Assert.Equal("{\"a\":\"1\"}", JSON.encode(new Dictionary<string, string> { { "a", "1" } }));
            Assert.Equal(new[] { 1, 2 }, JSON.decode<int[]>("[1,2]"));
        }

        [Fact]
        public void LoggerAppendsAndReadsLines()
        {
            // Path.Combine yields an absolute path starting with "/", so the nine parent steps
            // climb to the root and then descend into the test folder, for any base the name is
            // joined to that is at most nine levels deep.
            string name = "../../../../../../../../.." + Path.Combine(TestFolder.create(), "events");
            Logger logger = new Logger(name);

            Assert.Empty(logger.read());
            logger.writeLine("first");
            logger.write("second");
            // write adds no line break, so "second" and " part" become one line.
            logger.writeLine(" part");

            Assert.Equal(new[] { "first", "second part" }, logger.read());
        }

        [Fact]
        public void PipePassesOneMessageAtATime()
        {
            Pipe pipe = new Pipe(Path.Combine(TestFolder.create(), "pipe"));

            // "x" is what read returns when no message is waiting.
            Assert.Equal("x", pipe.read());
            pipe.write("run now");
            Assert.Equal("run now", pipe.read());
            // Reading consumes the message, so the next read is empty again.
            Assert.Equal("x", pipe.read());
        }

        [Fact]
        public void TimeCodeMeasuresStackedAndNamedTimers()
        {
            TimeCode.start();
            // A named timer is independent of the unnamed one just started, and starting it
            // returns -1 here.
            Assert.Equal(-1, TimeCode.start("named"));
            Thread.Sleep(50);
            // stop returns the elapsed milliseconds; the 50 ms sleep is checked loosely, between
            // 40 and 5000, to allow for scheduler delay.
            Assert.InRange(TimeCode.stop("named"), 40, 5000);
            // Stopping a name that is already stopped returns -1.
            Assert.Equal(-1, TimeCode.stop("named"));
            // The unnamed timer kept running through the named one.
            Assert.InRange(TimeCode.stop(), 40, 5000);
        }

        [Fact]
        public void RegistryWritesReadsAndDeletesValues()
        {
            // A fresh GUID in the key means no values are left over from earlier runs.
            string key = "Software\\PelnoVikTests\\" + Guid.NewGuid().ToString("N");

            Assert.Null(Registry.read(key, "hash"));
            Registry.write(key, "hash", "abc");
            Assert.Equal("abc", Registry.read(key, "hash"));
            Registry.delete(key, "hash");
            Assert.Null(Registry.read(key, "hash"));
        }

        [Fact]
        public void MutexLetsOnlyOneOwnerRunTheProgram()
        {
            string name = "Global\\{pelnovik-test-" + Guid.NewGuid().ToString("N") + "}";
            // Made here first: Mono can't set the access rule a creating Mutex adds, so it opens this.
            System.Threading.Mutex existing = new System.Threading.Mutex(false, name);
            PelnoVik.Tools.Mutex first = new PelnoVik.Tools.Mutex(name);
            Assert.True(first.singleProgramOwnershipCheck());

            bool secondRuns = true;
            // Checked from another thread, since the test thread already owns the name.
            Thread other = new Thread(() => secondRuns = new PelnoVik.Tools.Mutex(name).singleProgramOwnershipCheck());
            other.Start();
            other.Join();

            Assert.False(secondRuns);
        }

        [Fact]
        public void StorageListsDrivesAndMakesTemporaryFolders()
        {
            // On this platform the drive list contains the root "/".
            Assert.Contains("/", Storage.getDriveList());
            string first = Storage.getTemporaryDirectory();
            Assert.True(Directory.Exists(first));
            // Each call creates a new folder.
            Assert.NotEqual(first, Storage.getTemporaryDirectory());
            Assert.False(Storage.setEveryoneAccess(first));
        }

        [Fact]
        public void ConfigOptionAnnotationsAreReadableByReflection()
        {
            AnnotationClass options = typeof(ConfigOptions).GetCustomAttribute<AnnotationClass>();
            Assert.True(options.inherited);
            Assert.Equal("Base Config Options", typeof(BaseConfigOptions).GetCustomAttribute<AnnotationClass>().name);

            // Nested types of both option classes, kept only when they carry a DomainAnnotation,
            // are sorted by name so their declaration order doesn't matter.
            Type[] domains = typeof(ConfigOptions).GetNestedTypes().Concat(typeof(BaseConfigOptions).GetNestedTypes())
                .Where(t => t.GetCustomAttribute<DomainAnnotation>() != null).ToArray();
            Assert.Equal(new[] { "Brilavel", "Debug", "QuotePlus" }, domains.Select(t => t.Name).OrderBy(n => n));

            FieldInfo stream = typeof(BaseConfigOptions.Debug).GetField("stream");
            Assert.Equal(ConfigurationAnnotation.ConfigType.BitField, stream.GetCustomAttribute<ConfigurationAnnotation>().type);
            // ToDictionary throws on a repeated name, so this also checks that each bit name
            // appears once.
            Dictionary<string, int> bits = stream.GetCustomAttributes<BitFieldAnnotation>().ToDictionary(b => b.name, b => b.value);
            Assert.Equal((int)PelnoVik.Tools.Debug.Stream.ConsoleWrite, bits["Console"]);
            Assert.Equal((int)PelnoVik.Tools.Debug.Stream.LoggingServer, bits["Internet"]);
            Assert.Equal((int)ErrorLevel.Information, typeof(BaseConfigOptions.Debug).GetField("errorLevel").GetCustomAttributes<BitFieldAnnotation>().Single(b => b.name == "Information").value);
            Assert.Equal(4, typeof(ConfigOptions.Brilavel).GetField("soapUrl").GetCustomAttributes<OptionAnnotation>().Count());
            Assert.True(typeof(ConfigOptions.Brilavel).GetField("clientHash").GetCustomAttribute<ConfigurationAnnotation>().multiple);
        }
    }
}
