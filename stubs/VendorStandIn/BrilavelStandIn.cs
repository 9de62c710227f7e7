// Stand-in for the vendor's SOAP service: implements its contract over the state in StandInState.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using PelnoVik.BrilavelService;

namespace VendorStandIn
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class BrilavelStandIn : brilavelPortType
    {
        protected StandInClient client(string clientId)
        {
            StandInClient found;
            StandInState.data.clients.TryGetValue(clientId ?? "", out found);
            return found;
        }

        protected static void log(string text)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + text);
        }

        public ConfigData GetConfig(string ClientID)
        {
            lock (StandInState.sync)
            {
                log("GetConfig " + ClientID);
                StandInClient c = client(ClientID);
                return c == null ? null : c.config;
            }
        }

        public string[] GetList(string ClientID)
        {
            lock (StandInState.sync)
            {
                StandInClient c = client(ClientID);
                return c == null ? new string[0] : c.flagged.ToArray();
            }
        }

        public bool ClearList(string ClientID, string[] QuoteNoList)
        {
            lock (StandInState.sync)
            {
                StandInClient c = client(ClientID);
                if (c == null || QuoteNoList == null) return false;
                foreach (string quote in QuoteNoList)
                    c.flagged.Remove(quote);
                return true;
            }
        }

        public int SendData(string ClientID, HeaderLines HeaderData, DataLines[] DataLines)
        {
            lock (StandInState.sync)
            {
                if (client(ClientID) == null) return -1;
                StandInImport import = new StandInImport();
                import.importId = StandInState.received.imports.Count + 1;
                import.client = ClientID;
                import.header = HeaderData;
                import.lines = DataLines ?? new DataLines[0];
                StandInState.received.imports.Add(import);
                StandInState.save();
                log("SendData " + ClientID + " quote " + (HeaderData == null ? "" : HeaderData.QuoteNo) + " lines " + import.lines.Length + " import " + import.importId);
                return import.importId;
            }
        }

        public bool UploadImage(string ClientID, int ImportID, string ImageContent)
        {
            lock (StandInState.sync)
            {
                StandInImport import = StandInState.received.imports.FirstOrDefault(i => i.importId == ImportID && i.client == ClientID);
                if (import == null) return false;
                byte[] image = Convert.FromBase64String(ImageContent);
                import.imageCount++;
                StandInState.save();
                log("UploadImage import " + ImportID + " bytes " + image.Length);
                return true;
            }
        }

        /// <summary>
        /// An argument starting "JSON:" carries a message from the processor instead of a client id.
        /// </summary>
        public string[] GetWaitingPurchaseOrderList(string ClientID)
        {
            lock (StandInState.sync)
            {
                if (ClientID != null && ClientID.StartsWith("JSON:"))
                {
                    StandInState.received.messages.Add(ClientID.Substring(5));
                    StandInState.save();
                    log("Message " + ClientID.Substring(5));
                    return new string[0];
                }
                StandInClient c = client(ClientID);
                return c == null ? new string[0] : c.purchaseOrders.Keys.Except(c.syncedOrders).ToArray();
            }
        }

        public OrderData_V2 GetPurchaseOrders_V2(string ClientID, string QuoteNo)
        {
            lock (StandInState.sync)
            {
                StandInClient c = client(ClientID);
                OrderData_V2 order = null;
                if (c != null) c.purchaseOrders.TryGetValue(QuoteNo, out order);
                return order;
            }
        }

        /// <summary>
        /// Every waiting order of the quote stops waiting; it can still be fetched by its id.
        /// </summary>
        public bool PurchaseOrderSynced(string ClientID, string QuoteNo)
        {
            lock (StandInState.sync)
            {
                StandInClient c = client(ClientID);
                if (c == null) return false;
                foreach (string poId in c.purchaseOrders.Keys)
                {
                    if (c.purchaseOrders[poId].POHeaderLines_V2.Any(h => h.quoteNr == QuoteNo))
                        c.syncedOrders.Add(poId);
                }
                StandInState.received.synced.Add(QuoteNo);
                StandInState.save();
                return true;
            }
        }

        public PriceUpdate[] fetchAllPriceUpdates(string ClientID)
        {
            lock (StandInState.sync)
            {
                StandInClient c = client(ClientID);
                if (c == null) return new PriceUpdate[0];
                PriceUpdate[] updates = c.priceUpdates.ToArray();
                c.priceUpdates.Clear();
                return updates;
            }
        }

        public bool updateNewItemLineNo(string ClientID, string draftItemID, string NewLineNo)
        {
            lock (StandInState.sync)
            {
                Dictionary<string, string> line = new Dictionary<string, string>();
                line["client"] = ClientID;
                line["draftItemID"] = draftItemID;
                line["newLineNo"] = NewLineNo;
                StandInState.received.newLineNumbers.Add(line);
                StandInState.save();
                log("updateNewItemLineNo " + draftItemID + " " + NewLineNo);
                return true;
            }
        }

        public bool setupClient(string clientId, string quotePackage, string quotePackageId, string dbDirectory, string imagesDirectory, string fileString, string startTime, string endTime) { throw new NotSupportedException(); }
        public OrderData GetPurchaseOrders(string ClientID, string QuoteNo) { throw new NotSupportedException(); }
        public bool SendErrorReport(string ClientID, string ErrorReport) { throw new NotSupportedException(); }
        public bool IsSendErrorReport(string ClientID) { throw new NotSupportedException(); }
        public PriceUpdate[] fetchSinglePriceUpdates(string ClientID, string QuoteNo) { throw new NotSupportedException(); }
        public bool verifyPartsUpdate(string ClientID, int draftID, int draftItemID) { throw new NotSupportedException(); }
    }
}
