using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;

namespace PelnoVik.Tools
{
    public class Network
    {
        /// <summary>
        /// Sends the data as a form POST and returns the response body as text.
        /// </summary>
        public static string post(string url, Dictionary<string, string> data)
        {
            NameValueCollection values = new NameValueCollection();
            foreach (string key in data.Keys)
                values.Add(key, data[key]);

            using (WebClient client = new WebClient())
            {
                byte[] response = client.UploadValues(url, "POST", values);
                return Encoding.UTF8.GetString(response);
            }
        }
    }
}
