/*
 * Declares the Debug configuration domain: which message levels to log, where to send them and how
 * to format each line. The two BitField settings combine flags by adding their values.
 */
using PelnoVik.Tools.Annotations;

namespace PelnoVik.Tools
{
    [AnnotationClass("Base Config Options", "")]
    public class BaseConfigOptions
    {


        [DomainAnnotation]
        public class Debug
        {
            /// <summary>
            /// The default of 14 is Warning 2 + Error 4 + FatalError 8, so it leaves out Notice 1
            /// and Information 16. Adding Information gives 30.
            /// </summary>
            [ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.BitField, 14, "Errors To Log", "Defines the Error level shown for the application")]
            [BitFieldAnnotation("Notice", 1, "Gives Details as to what the program is doing.")]
            [BitFieldAnnotation("Warning", 2, "Recoverable errors internal to the program.")]
            [BitFieldAnnotation("Error", 4, "An error which should be addressed, is being recovered but may cause a fatal error in the future.")]
            [BitFieldAnnotation("FatalError", 8, "Fatal Error, causes a program termination.")]
            [BitFieldAnnotation("Information", 16, "Additional Information about what the program is doing generally not required.")]
            public int errorLevel = 0;

            /// <summary>
            /// The default of 1 selects File alone. The attributes list Console (8) before EventLog
            /// (4), so go by each value, not the order. File plus Console is 9.
            /// </summary>
            [ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.BitField, 1, "How to Log", "Defines where logging messages are sent for the application")]
            [BitFieldAnnotation("File", 1, "A file with the same name as the launching executable.")]
            [BitFieldAnnotation("Memory", 2, "An internal memory log, inaccessable except to the software.")]
            [BitFieldAnnotation("Console", 8, "Output when running the system from console.")]
            [BitFieldAnnotation("EventLog", 4, "The systems event log.")]
            [BitFieldAnnotation("ConsoleWait", 16, "USE AT OWN RISK: Waits for any keypress after each console write.")]
            [BitFieldAnnotation("Internet", 32, "Sends information to central server (defined in config).")]
            public int stream = 0;

            [ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.Boolean, true, "Show Error Levels in Logs", "Defines if error levels are show in the logs.")]
            public bool showErrorLevels;

            [ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.Boolean, true, "Show Time Stamps in Logs", "Defines if timestamps are show in the logs.")]
            public bool showLogTimestamp;

            /// <summary>
            /// A custom DateTime.ToString pattern: day, month, two-digit year, then 24-hour time.
            /// </summary>
            [ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.String, "dd/MM/yy HH:mm:ss", "Time Stamp Format", "Defines the timestamp format, see .net DateTime.ToString for futher details.")]
            public string timestampFormat;

            /// <summary>
            /// Its description ties this URL to the Internet (32) stream bit.
            /// </summary>
            [ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.String, "http://server/", "Url of logging server", "The Url of the central logging server. If it doesnt exists it will not transmit.")]
            public string loggingServer;
        }

    }
}
