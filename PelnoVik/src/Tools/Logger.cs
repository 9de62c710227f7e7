/*
 * Appends text to a log file in the config directory, named from the given name plus ".log",
 * opening and closing the file on every write, and can read the whole log back as lines.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;


namespace PelnoVik.Tools
{
    public class Logger
    {
        protected string filename = null;

        public Logger(string filename)
        {
            this.filename = Config.path() + filename + ".log";
        }

        public void writeLine(string message)
        {
            write(message + System.Environment.NewLine);
        }

        public void write(string message)
        {
            StreamWriter writer = new StreamWriter(new FileStream(filename, FileMode.Append));
            writer.Write(message);
            writer.Close();
        }

        public List<string> read()
        {
            try
            {
                // A missing log gives an empty list, while any read error gives null, so callers
                // must handle both.
                if (!File.Exists(filename))
                    return new List<string>();

                string[] content = File.ReadAllLines(filename);
                return content.ToList();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
