/*
 * Tests for NetworkServer and Debug. The server test installs a requestProcessor delegate, posts
 * form bodies with WebClient and checks what the callback saw and wrote back; it then stops the
 * server and starts a new one on the same port. The Debug test sends output to the in-memory log
 * and to the shared StandIn's logging server with a Warning and Error mask, and checks which lines
 * each destination got. Its finally block resets the static Debug and Config state for later
 * tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using PelnoVik.Tools;
using Xunit;

namespace PelnoVik.Tests
{
    public class LoggingAndServerTests
    {
        [Fact]
        public void NetworkServerHandsGetAndPostParametersToItsCallback()
        {
            int port = TestFolder.freePort();
            // The port goes into Config before the server is built, which is how the server is
            // given Server.port.
            Config.set("Server", "port", port);
            NetworkServer server = new NetworkServer();
            List<string> seen = new List<string>();
            // The callback gets the method, the URL, the query and form parameters, and a writer
            // whose text becomes the response body.
            server.requestProcessor = delegate (string method, Uri url, Dictionary<string, string> getParams, Dictionary<string, string> postParams, ref StreamWriter response)
            {
                if (getParams.ContainsKey("fail")) throw new InvalidOperationException("callback failed");
                // Records "METHOD path query form", for example "POST /orders quote=12
                // status=sent,count=2".
                seen.Add(method + " " + url.AbsolutePath + " " + string.Join(",", getParams.Select(p => p.Key + "=" + p.Value)) + " " + string.Join(",", postParams.Select(p => p.Key + "=" + p.Value)));
                response.Write(getParams.ContainsKey("quote") ? "reply to " + getParams["quote"] : "");
            };
            server.startServerThread();
            try
            {
                // Uses the default body and 50 tries, so the server thread gets about five seconds
                // to start listening.
                Assert.Equal("reply to 12", post(port, "/orders?quote=12"));
                Assert.Equal("POST /orders quote=12 status=sent,count=2", seen[0]);
                // A repeated field keeps its last value, and a failing callback leaves the server serving.
                Assert.Equal("reply to 14", post(port, "/orders?quote=14", "status=sent&status=paid", 1));
                Assert.Equal("POST /orders quote=14 status=paid", seen[1]);
                // The reply is ignored; this request only makes the callback throw.
                post(port, "/orders?fail=1", "", 1);
                // A single try means the server must answer at once after the failed callback.
                Assert.Equal("reply to 15", post(port, "/orders?quote=15", tries: 1));
            }
            finally
            {
                server.stopServerThread();
            }

            // Stopping releases the port, so a new server on it serves the next request.
            NetworkServer restarted = new NetworkServer();
            // Reuses the same delegate; Server.port is still set in Config.
            restarted.requestProcessor = server.requestProcessor;
            restarted.startServerThread();
            try
            {
                Assert.Equal("reply to 13", post(port, "/orders?quote=13"));
            }
            finally
            {
                restarted.stopServerThread();
            }
        }

        static string post(int port, string path, string body = "status=sent&count=2", int tries = 50)
        {
            // Each WebException, a refused connection or an error status, waits 100 ms before the
            // next try.
            for (int i = 0; i < tries; i++)
            {
                try { return new WebClient().UploadString("http://127.0.0.1:" + port + path, body); }
                catch (WebException) { System.Threading.Thread.Sleep(100); }
            }
            // When every try fails, null is returned, so the Equal assertions that follow fail.
            return null;
        }

        [Fact]
        public void DebugWritesLevelsInTheMaskToItsStreams()
        {
            StandIn standIn = Vendor.get();
            // The logging server is the StandIn's HTTP address.
            Config.set("Debug", "loggingServer", standIn.httpUrl);
            Debug.clearMemoryLog();
            Debug.debugStream = (int)(Debug.Stream.InMemory | Debug.Stream.LoggingServer);
            Debug.errorLevel = (int)(ErrorLevel.Warning | ErrorLevel.Error);
            try
            {
                // Notice is not in the mask, so this line must appear nowhere.
                Debug.writeLine("hidden notice", ErrorLevel.Notice, ErrorType.Network);
                try { throw new InvalidOperationException("broken"); }
                catch (Exception e) { Debug.writeLine("shown warning", ErrorLevel.Warning, ErrorType.Database, e); }
                // Written while alwaysLogModifyQueries is not set to false, so it is expected in
                // the memory log even though ModifyQuery is outside the mask; once the setting is
                // false, the next line is dropped.
                Debug.writeLine("modify query", ErrorLevel.ModifyQuery, ErrorType.Database);
                Config.set("Debug", "alwaysLogModifyQueries", false);
                Debug.writeLine("hidden query", ErrorLevel.ModifyQuery, ErrorType.Database);

                string log = Debug.getMemoryLog();
                Assert.DoesNotContain("hidden", log);
                Assert.Contains("Warning : Database : shown warning", log);
                Assert.Contains("System.InvalidOperationException: broken", log);
                Assert.Contains("ModifyQuery : Database : modify query", log);
                // Single throws unless exactly one line received by the logging server starts with
                // the warning text.
                Dictionary<string, string> sent = standIn.received().logLines.Single(l => l["message"].StartsWith("shown warning"));
                Assert.Equal(new[] { "Warning", "Database" }, new[] { sent["level"], sent["type"] });
                Assert.Contains("broken", sent["escapedExceptionString"]);
                // Two lines reach the logging server in all; only the warning's fields are
                // checked.
                Assert.Equal(2, standIn.received().logLines.Count);
            }
            finally
            {
                Config.remove("Debug", "alwaysLogModifyQueries");
                Debug.debugStream = 0;
                Debug.errorLevel = 14;
            }
        }
    }
}
