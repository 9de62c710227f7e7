using System.Collections.Generic;

namespace PelnoVik.Processor
{
    /// <summary>
    /// Loads config on construction, then processes every Brilavel clientHash key as a separate
    /// user.
    /// </summary>
    public class PCGenericProcessor
    {
        public const string appVersion = "7.08";

        protected List<PCUser> users = new List<PCUser>();
        public PCGenericProcessor()
        {
            Tools.Config.read();
        }

        public void process()
        {
            Tools.Debug.writeLine("Starting Brilavel Generic Processor", Tools.ErrorLevel.Notice);

            // Collects every key in the Brilavel domain starting with "clientHash"; the values are
            // the user hashes.
            Dictionary<string, string> users = Tools.Config.getDomainKeysStartingWith("Brilavel", "clientHash");

            Tools.Debug.writeLine("Found '" + users.Keys.Count + "' user hashes for processing", Tools.ErrorLevel.Notice);

            // Users that fail isValid are dropped here and never processed.
            foreach (string key in users.Keys)
            {
                PCUser user = new PCUser(users[key]);
                if (user.isValid())
                    this.users.Add(user);
            }

            Tools.Debug.writeLine("Found '" + this.users.Count + "' valid users for processing.", Tools.ErrorLevel.Notice);

            // Users run one after another, in config key order.
            foreach (PCUser user in this.users)
                user.process();

            Tools.Debug.writeLine("Ending Brilavel Generic Processor", Tools.ErrorLevel.Notice);

        }
    }
}
