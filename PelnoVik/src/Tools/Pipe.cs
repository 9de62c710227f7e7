/*
 * Passes one string at a time between processes through a file: write() waits until the file is
 * absent and then creates it with the text, and read() returns its content and deletes it, which
 * frees the slot for the next write. The polling delay comes from Pipe.sleepInterval in the
 * config, with a default of 750 ms.
 */
using System;
using System.IO;
using System.Threading;

namespace PelnoVik.Tools
{
    public class Pipe
    {
        protected int sleepInterval = 750;
        protected string communicationFilename = "";

        public Pipe(string communicationFilename)
        {
            Debug.writeLine("Communication Pipe being setup '" + communicationFilename + "' ", ErrorLevel.Information, ErrorType.AccessRights);
            this.communicationFilename = communicationFilename;
            // Config must already be read, or the 750 ms default stays.
            sleepInterval = Config.get("Pipe", "sleepInterval", sleepInterval);
        }

        public string read()
        {
            Debug.writeLine("Attempting to read pipe '" + communicationFilename + "'", ErrorLevel.Information, ErrorType.AccessRights);
            FileInfo info = new FileInfo(communicationFilename);
            if (info.Exists)
            {
                try
                {
                    string result;
                    using (StreamReader reader = new StreamReader(new FileStream(communicationFilename, FileMode.Open)))
                        result = reader.ReadToEnd();
                    Debug.writeLine("Successfully read pipe '" + communicationFilename + "'", ErrorLevel.Information, ErrorType.AccessRights);

                    // Deleting after reading lets the next write() proceed; if the delete throws,
                    // the catch returns "z" even though the content was read.
                    delete();
                    Debug.writeLine("Successfully deleted pipe '" + communicationFilename + "'", ErrorLevel.Information, ErrorType.AccessRights);

                    return result;
                }
                catch (Exception e)
                {
                    Debug.writeLine("Failed reading pipe '" + communicationFilename + "'", ErrorLevel.Notice, ErrorType.AccessRights, e);
                    // A read failure returns "z" and a missing file returns "x" in place of
                    // content.
                    return "z";
                }
            }
            else
            {
                return "x";
            }
        }

        public void write(string str)
        {
            bool success = false;

            // Blocks without limit: the outer loop waits while the file exists, and the inner loop
            // keeps retrying CreateNew, which fails while any file of that name is present.
            while (!success)
            {
                FileInfo info = new FileInfo(communicationFilename);

                if (info.Exists)
                {
                    Thread.Sleep(sleepInterval);
                    continue;
                }

                while (!success)
                {
                    try
                    {
                        StreamWriter writer = new StreamWriter(new FileStream(communicationFilename, FileMode.CreateNew));
                        writer.Write(str);
                        writer.Close();
                        Debug.writeLine("Writing to pipe '" + str + "'", ErrorLevel.Notice, ErrorType.AccessRights);
                        success = true;
                    }
                    catch (Exception)
                    {
                        Thread.Sleep(sleepInterval);
                        continue;
                    }

                }
            }
        }

        public void delete()
        {
            Debug.writeLine("Communication pipe '" + communicationFilename + "' is being deleted.", ErrorLevel.Notice, ErrorType.AccessRights);
            FileInfo info = new FileInfo(communicationFilename);

            if (info.Exists)
            {
                info.Delete();
            }
        }
    }
}
