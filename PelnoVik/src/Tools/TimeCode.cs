/*
 * Measures elapsed milliseconds with static timers shared across the program: unnamed timers form
 * a stack, so each stop() ends the latest start(), and named timers live in a dictionary keyed by
 * name.
 */
using System;
using System.Collections.Generic;

namespace PelnoVik.Tools
{
    public class TimeCode
    {
        protected static List<DateTime> popTimers = new List<DateTime>();
        protected static Dictionary<string, DateTime> timers = new Dictionary<string, DateTime>();
        public static void start()
        {
            popTimers.Add(DateTime.Now); //Pop timer

        }
        /// <summary>
        /// Restarting a running name returns its elapsed time so far and starts it again; a new
        /// name returns -1.
        /// </summary>
        public static int start(string name)
        {
            if (timers.ContainsKey(name))
            {
                int output = TimeCode.stop(name);
                timers[name] = DateTime.Now;
                return output;
            }
            else
            {
                timers.Add(name, DateTime.Now);
                return -1;
            }

        }
        public static int stop()
        {
            // Calling stop() with no pending start() throws, because index Count - 1 is -1.
            DateTime dt = popTimers[popTimers.Count - 1];
            popTimers.RemoveAt(popTimers.Count - 1);
            TimeSpan ts = new TimeSpan(DateTime.Now.Ticks - dt.Ticks);

            return (int)ts.TotalMilliseconds;
        }
        public static int stop(string name)
        {
            // An unknown name gives -1 instead of an exception.
            if (!timers.ContainsKey(name))
                return -1;
            DateTime dt = timers[name];
            timers.Remove(name);
            TimeSpan ts = new TimeSpan(DateTime.Now.Ticks - dt.Ticks);
            return (int)ts.TotalMilliseconds;

        }
        public static int stopReset()
        {
            int output = stop();
            start();
            return output;
        }
        public static int stopReset(string name)
        {
            int output = stop(name);
            // stop removed the name, so this start adds it fresh; its -1 result is discarded.
            start(name);
            return output;
        }
    }
}
