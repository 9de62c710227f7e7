/*
 * Represents one config file line, either raw text kept verbatim or a domain/key/value entry
 * rendered as "domain.key=value".
 */
namespace PelnoVik.Tools
{
    public class ConfigLine
    {
        protected string domain = "";
        protected string key = "";
        protected string value = "";
        /// <summary>
        /// When non-null, ToString returns it as is; update() replaces it with generated text.
        /// </summary>
        protected string line = null;

        public ConfigLine(string line)
        {
            this.line = line;
        }

        public ConfigLine(string domain, string key, string value)
        {
            this.domain = domain;
            this.key = key;
            this.value = value;
            // line is still null here, so ToString falls through to generateLine.
            line = ToString();
        }

        public ConfigLine(string domain, string key, string value, string line)
        {
            this.domain = domain;
            this.key = key;
            this.value = value;
            this.line = line;
        }

        public void update(string value)
        {
            this.value = value;
            // The line is regenerated, so "Pipe . sleepInterval = 750" becomes
            // "Pipe.sleepInterval=900" and the original spacing is lost.
            line = generateLine();
        }

        public bool isEqual(string domain, string key)
        {
            return (this.domain == domain && this.key == key);
        }

        public string generateLine()
        {
            return domain + "." + key + "=" + value;
        }

        public override string ToString()
        {
            if (line != null)
                return line;
            else
                return generateLine();
        }
    }
}
