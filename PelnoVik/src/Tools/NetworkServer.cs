/*
 * Runs an HTTP listener on a background thread. It reads each request's query and form-body
 * parameters into dictionaries and passes them, with a UTF-8 response writer, to the
 * requestProcessor delegate. The port defaults to 2055 and can be replaced from the configuration
 * section "Server", key "port". startServerThread launches runServer, and stopServerThread clears
 * the active flag and wakes the blocked listener so the loop can end. Requests are served one
 * after another, and an exception during one request aborts only that response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Threading;

namespace PelnoVik.Tools
{
    public class NetworkServer
    {
        /// <summary>
        /// The response writer is passed by ref; after the call, runServer closes whatever writer
        /// the variable holds, which flushes the body and ends the response.
        /// </summary>
        public delegate void RequestProcessor(string method, Uri url, Dictionary<string, string> getParams, 
            Dictionary<string, string> postParams, ref StreamWriter response);

        protected long sleep = 0;
        protected bool active = true;
        protected int port = 2055;
        protected Thread thread = null;
        protected HttpListener listener = null;

        /// <summary>
        /// When null, each request is answered by closing the output stream with no body, and no
        /// parameters are read.
        /// </summary>
        public RequestProcessor requestProcessor = null;

        public NetworkServer()
        {
            this.port = Config.get("Server", "port", this.port);
        }

        /// <summary>
        /// Copies every query-string pair into a dictionary, logging each pair with a 1-based
        /// counter.
        /// </summary>
        protected Dictionary<string, string> getGetParameters(HttpListenerContext context)
        {
            int count = 1;
            Dictionary<string, string> getParams = new Dictionary<string, string>();
            Debug.writeLine("Get Params: " + context.Request.QueryString.Count, ErrorLevel.Information, ErrorType.Network);
            foreach (string name in context.Request.QueryString)
            {
                Debug.writeLine("GET " + count + ": " + name + " = " + context.Request.QueryString[name], ErrorLevel.Information, ErrorType.Network);
                getParams.Add(name, context.Request.QueryString[name]);
                count++;
            }
            return getParams;
        }

        /// <summary>
        /// Reads the whole body in the request's encoding and splits it on '&amp;', then on '=',
        /// without URL decoding: "a=1&amp;b=2" gives a→1 and b→2, while "a%20b=1" keeps the key
        /// "a%20b". An empty body gives an empty dictionary. A piece without exactly one '=', such
        /// as "flag" or "a=b=c", is logged and stops parsing, and only the pairs before it are
        /// returned.
        /// </summary>
        protected Dictionary<string, string> getPostParameters(HttpListenerContext context)
        {
            Dictionary<string, string> postParams = new Dictionary<string, string>();

            StreamReader sr = new StreamReader(
                context.Request.InputStream, 
                context.Request.ContentEncoding
                );

            string postParamString = sr.ReadToEnd();
            sr.Close();

            if (postParamString.Length == 0) return postParams;
            string[] postArray = postParamString.Split('&');

            Debug.writeLine("Post Params: " + postArray.Length, ErrorLevel.Information, ErrorType.Network);

            int count = 1;
            foreach (string param in postArray)
            {
                string[] values = param.Split('=');
                if (values.Length != 2)
                {
                    Debug.writeLine("Failed Parsing Param: " + param, ErrorLevel.Error, ErrorType.Network);
                    return postParams;
                }

                // A repeated name keeps its last value.
                postParams[values[0]] = values[1];
                Debug.writeLine("Post " + count + ": " + values[0] + " = " + values[1], ErrorLevel.Information);
                count++;
            }

            return postParams;
        }

        protected void runServer()
        {
            // The * prefix makes the listener accept requests on this port for any host name.
            string serveraddress = "http://*:" + this.port.ToString() + "/";

            listener = new HttpListener();
            listener.Prefixes.Add(serveraddress);
            listener.Start();
            Debug.writeLine("Listening on: " + serveraddress, ErrorLevel.Notice, ErrorType.Network);
            // Requests are handled one at a time on this thread, so a slow requestProcessor delays
            // every later request.
            while (this.active)
            {
                HttpListenerContext context = listener.GetContext();
                Debug.writeLine(context.Request.HttpMethod + ": " + context.Request.Url.ToString(), ErrorLevel.Information);

                try
                {
                    if (this.requestProcessor != null)
                    {
                        Dictionary<string, string> getParams = this.getGetParameters(context);
                        Dictionary<string, string> postParams = this.getPostParameters(context);

                        StreamWriter response = new StreamWriter(context.Response.OutputStream, System.Text.Encoding.UTF8);
                        this.requestProcessor(context.Request.HttpMethod, context.Request.Url, getParams, postParams, ref response);
                        
                        response.Close();
                    }
                    else
                    {
                        context.Response.OutputStream.Close();
                    }
                }
                catch (Exception e)
                {
                    // A failing request is dropped and the server keeps serving.
                    Debug.writeLine("Failed serving request", ErrorLevel.Error, ErrorType.Network, e);
                    context.Response.Abort();
                }
            }
        }

        public void startServerThread()
        {
            Debug.writeLine("Starting HTTP Server", ErrorLevel.Notice, ErrorType.Network);
            // Each call starts a new thread and replaces the stored reference, and
            // stopServerThread acts only on that latest thread.
            this.thread = new Thread(new ThreadStart(runServer));
            this.thread.Start();
        }

        public void stopServerThread()
        {
            Debug.writeLine("Stopping HTTP Server", ErrorLevel.Notice, ErrorType.Network);
            if (this.thread != null)
            {
                if (this.thread.IsAlive)
                {
                    this.active = false;
                    // Sends a dummy request to wake the blocked GetContext so the loop can see
                    // active is false. Join then waits up to one second; the listener is closed,
                    // releasing the port, before the thread is aborted.
                    Network.post("http://127.0.0.1:" + this.port + "/", new Dictionary<string, string>());
                    this.thread.Join(1000);
                    this.listener.Close();
                    this.thread.Abort();
                }
            }
        }
    }
}
