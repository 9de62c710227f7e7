/*
 * Logs the DLL version through Debug, then creates a PCGenericProcessor and runs its process
 * method; getVersion returns a fixed string.
 */
using PelnoVik.Tools;
using System;
using PelnoVik.Processor;

namespace PelnoVik
{
    public class BrilaVelProcessorMain
    {
        public void processSingle()
        {
            Debug.writeLine("DLL Version: " + getVersion(), ErrorLevel.Information, ErrorType.Unknown, null);

            PCGenericProcessor processor = new PCGenericProcessor();
            processor.process();
        }

        public static string getVersion()
        {
            return "7.08";
        }

    }
}
