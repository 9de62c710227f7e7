// Stand-in for the vendor's servers: the state it serves, read from the JSON data file named on
// its command line, and what it has received, written beside that file as <data>.received.json.
using System.Collections.Generic;
using System.IO;
using PelnoVik.BrilavelService;
using PelnoVik.Tools;

namespace VendorStandIn
{
    public class StandInClient
    {
        public ConfigData config;
        public List<string> flagged = new List<string>();
        public Dictionary<string, OrderData_V2> purchaseOrders = new Dictionary<string, OrderData_V2>();
        public List<PriceUpdate> priceUpdates = new List<PriceUpdate>();
        public List<string> syncedOrders = new List<string>();
    }

    public class StandInData
    {
        public Dictionary<string, StandInClient> clients = new Dictionary<string, StandInClient>();
    }

    public class StandInImport
    {
        public int importId;
        public string client;
        public HeaderLines header;
        public DataLines[] lines;
        public int imageCount;
    }

    public class StandInReceived
    {
        public List<StandInImport> imports = new List<StandInImport>();
        public List<string> messages = new List<string>();
        public List<string> synced = new List<string>();
        public List<Dictionary<string, string>> newLineNumbers = new List<Dictionary<string, string>>();
        public List<Dictionary<string, string>> logLines = new List<Dictionary<string, string>>();
    }

    /// <summary>
    /// One lock guards both, since the SOAP host and the HTTP listener run on their own threads.
    /// </summary>
    public static class StandInState
    {
        public static readonly object sync = new object();
        public static StandInData data;
        public static StandInReceived received = new StandInReceived();
        public static string receivedPath;

        /// <summary>
        /// "$DATA" in a config value stands for the data file's folder, so a sample can be copied
        /// anywhere.
        /// </summary>
        public static void load(string dataPath)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(dataPath));
            data = JSON.decode<StandInData>(File.ReadAllText(dataPath).Replace("$DATA", folder.Replace("\\", "\\\\")));
            receivedPath = Path.Combine(folder, Path.GetFileNameWithoutExtension(dataPath) + ".received.json");
            save();
        }

        public static void save()
        {
            File.WriteAllText(receivedPath, JSON.encode(received));
        }
    }
}
