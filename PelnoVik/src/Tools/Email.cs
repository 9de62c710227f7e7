/*
 * Sends plain-text mail over SMTP with SSL, using settings held in static fields shared by all
 * callers. setup fills these fields once, preferring the Email config section over its arguments.
 * SendWithAttachments calls setup with null defaults, so an earlier explicit setup keeps its
 * values. It then builds the message, turns each named string into an attachment and reports
 * success as a boolean.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Net;

namespace PelnoVik.Tools
{
    public class Email
    {
        protected static string host = null;
        protected static string port = null;
        protected static string username = null;
        protected static string password = null;
        protected static string from = null;

        public static void setup(string host, string port, string username, string password, string from)
        {
            // Once host is set, later calls return at once, so the first completed setup's values
            // stay for the life of the process.
            if (Email.host != null)
                return;

            // Values in the Email config section override the arguments, which act only as
            // defaults.
            // The host is set last, as it marks setup as done for other threads.
            Email.port = Config.get("Email", "port", port);
            Email.username = Config.get("Email", "username", username);
            Email.password = Config.get("Email", "password", password);
            Email.from = Config.get("Email", "from", from);
            Email.host = Config.get("Email", "server", host);

        }

        public static bool Send(string to, string subject, string body)
        {
            return SendWithAttachments(to, subject, body, new Dictionary<string, string>());
        }

        public static bool SendWithAttachments(string to, string subject, string body, Dictionary<string, string> attachments)
        {
            setup(null, null, null, null, null);

            // A null or non-numeric port makes int.Parse throw here, outside the try, so the
            // exception reaches the caller instead of a false result.
            SmtpClient client = new SmtpClient(host, int.Parse(port));
            client.EnableSsl = true;
            client.DeliveryMethod = SmtpDeliveryMethod.Network;
            // Clearing the default-credentials flag resets Credentials, so it comes first.
            client.UseDefaultCredentials = false;
            client.Credentials = new NetworkCredential(username, password);
            MailMessage message = new MailMessage(from, to);
            message.Subject = subject;
            message.Body = body;
            foreach (string name in attachments.Keys)
            {
                // Each value is written as text into its own stream, and Position is reset to 0 so
                // the attachment is read from the start; the dictionary key becomes the attachment
                // name.
                System.IO.MemoryStream stream = new System.IO.MemoryStream();
                System.IO.StreamWriter writer = new System.IO.StreamWriter(stream);
                writer.Write(attachments[name]);
                writer.Flush();
                stream.Position = 0;

                Attachment attachment = new Attachment(stream, name);
                message.Attachments.Add(attachment);
            }
            try
            {
                client.Send(message);
            }
            catch (Exception e)
            {
                // Any send failure is reported only as false; the exception itself is discarded.
                return false;
            }
            finally
            {
                // Disposing the message also disposes its attachments and their streams.
                message.Dispose();
                client.Dispose();
            }

            return true;
        }
    }
}
