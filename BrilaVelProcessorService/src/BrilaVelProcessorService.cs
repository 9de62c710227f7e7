/*
 * Runs a polling processor on one background thread while the Windows service is running. OnStart
 * starts a thread that loops: build a processor, run one pass, sleep two seconds, and log and
 * pause after any exception. OnStop sets the shared exit flag and waits for the loop to notice it.
 */
using PelnoVik;
using PelnoVik.Tools;
using System.ComponentModel;
using System.ServiceProcess;
using System.Threading;

namespace BrilaVelProcessorService
{
    public class BrilaVelProcessorService : ServiceBase
    {
        /// <summary>
        /// Static and checked in OnStart, so a second start does not launch another loop while this
        /// is set.
        /// </summary>
        protected static Thread thread = null;

        /// <summary>
        /// Checked only after each pass, so a stop takes effect after the current pass and its
        /// two-second sleep.
        /// </summary>
        protected static bool exit = false;
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            this.ServiceName = "Service1";
        }

        public BrilaVelProcessorService()
        {
            InitializeComponent();
            Config.read();
        }

        public static void launchProcessor()
        {
            do
            {
                try
                {
                    // A new processor is built each pass, so no processor state carries over
                    // between passes.
                    BrilaVelProcessorMain processor = new BrilaVelProcessorMain();

                    processor.processSingle();

                    Thread.Sleep(2000);
                }
                catch (System.Exception ex)
                {
                    Debug.writeLine("BrilaVel Processor Crashed It was handled correctly", ErrorLevel.Information, ErrorType.Crash, ex);
                    Thread.Sleep(2000);
                }
            } while (!exit);
        }

        protected override void OnStart(string[] args)
        {
            Debug.writeLine("Starting Service", ErrorLevel.Execution, ErrorType.Service);

            if (thread == null)
            {
                exit = false;
                thread = new Thread(new ThreadStart(launchProcessor));
                thread.Start();
            }
        }

        protected override void OnStop()
        {
            Debug.writeLine("stopping Service", ErrorLevel.Execution, ErrorType.Service);
            exit = true;

            thread.Join();

            if (thread != null)
                thread.Abort();
        }
    }
}
