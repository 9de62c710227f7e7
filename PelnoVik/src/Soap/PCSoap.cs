/*
 * Exposes the remote SOAP service as static methods that share one lazily built
 * brilavelPortTypeClient. Each method logs an Information line naming the remote operation, with
 * its arguments rendered by convertArgs, and calls that operation through the use property. On any
 * exception it logs an Error line with the same arguments and rethrows, except
 * getWaitingPurchaseOrderList, which returns null instead. The use property builds the client
 * through createBrilavelSoap on first access and again whenever the current one is Faulted. The
 * endpoint URL is read from Config on every build.
 */
using PelnoVik.BrilavelService;
using PelnoVik.Tools;

using System;
using System.Net;
using System.ServiceModel;

namespace PelnoVik.Soap
{
	public class PCSoap
    {
        /// <summary>
        /// Endpoint used when building the client. createBrilavelSoap overwrites it with the result
        /// of Config.get, which receives the current value as its third argument.
        /// </summary>
        protected static string brilavelSoapUrl = "http://soap1.vendor.example/SoapServer/soapserver.php";
        /// <summary>
        /// The single shared client: null until the first call through use, and replaced by each
        /// rebuild.
        /// </summary>
        protected static brilavelPortTypeClient soap = null;



        /*
         * Setup the SOAP class
         */
        protected static brilavelPortTypeClient createBrilavelSoap()
        {
			// Turns off the HTTP 100-Continue handshake for requests that ServicePointManager sets
			// up afterwards; the setting is process-wide, not tied to this client.
			ServicePointManager.Expect100Continue = false;

			//Set the address
			PCSoap.brilavelSoapUrl = Config.get("Brilavel", "soapUrl", PCSoap.brilavelSoapUrl);

			//Create binding
			BasicHttpBinding binding = new BasicHttpBinding();
			// All three limits are 33554432 bytes, which is 32 MiB. In the default buffered
			// transfer mode, BasicHttpBinding requires MaxBufferSize and MaxReceivedMessageSize to
			// be equal, and here they are.
			binding.MaxBufferPoolSize = 33554432;
			binding.MaxBufferSize = 33554432;
			binding.MaxReceivedMessageSize = 33554432;

			//Create endpoint
			EndpointAddress endpoint = new EndpointAddress(brilavelSoapUrl);

			//Create the client
			PCSoap.soap = new brilavelPortTypeClient(binding, endpoint);

			// The new client is stored in the shared field as well as returned, so use hands it
			// out on later calls until it faults.
			return PCSoap.soap;
        }




        /*
         * Convert the args from the function into a string for logging purposes
         */
        protected static string convertArgs(params Object[] args)
        {
            // Builds one log string by appending a space-led piece for each argument, chosen by
            // the argument's runtime type name. The result starts with a space, or is empty when
            // there are no arguments.
            string retVal = "";
            foreach (var arg in args)
            {
                // Because the match is on the exact full type name, only those exact types reach
                // the special cases. A null argument throws here, since GetType is called on it.
                switch (arg.GetType().ToString())
                {
                    // Example: new[] {"A", "B"} becomes " 0:A 1:B".
                    case "System.String[]":
                        string[] strings = (string[])arg;
                        for (var i = 0; i < strings.Length; i++)
                            retVal += " " + i + ":" + strings[i];
                        break;

                    // The header, and each entry of a DataLines array, is written one field per
                    // line, with two extra newlines after each block.
                    case "PelnoVik.BrilavelService.HeaderLines":
                        HeaderLines header = (HeaderLines)arg;
                        retVal += " HeaderLines Values:\n";
                        retVal += " ClaimNo:" + header.ClaimNo + "\n";
                        retVal += " CustName:" + header.CustName + "\n";
                        retVal += " EstimatorName:" + header.EstimatorName + "\n";
                        retVal += " localAppVersion:" + header.localAppVersion + "\n";
                        retVal += " QuoteNo:" + header.QuoteNo + "\n";
                        retVal += " Rego:" + header.Rego + "\n";
                        retVal += " VehBodyStyle:" + header.VehBodyStyle + "\n";
                        retVal += " VehColour:" + header.VehColour + "\n";
                        retVal += " VehMake:" + header.VehMake + "\n";
                        retVal += " VehModel:" + header.VehModel + "\n";
                        retVal += " VehModelNo:" + header.VehModelNo + "\n";
                        retVal += " VehMonth:" + header.VehMonth + "\n";
                        retVal += " VehSeries:" + header.VehSeries + "\n";
                        retVal += " VehTransmission:" + header.VehTransmission + "\n";
                        retVal += " VehYear:" + header.VehYear + "\n";
                        retVal += " VINNo:" + header.VINNo + "\n";
                        retVal += "\n\n";
                        break;

                    case "PelnoVik.BrilavelService.DataLines[]":
                        DataLines[] lines = (DataLines[])arg;
                        for (var i = 0; i < lines.Length; i++)
                        {
                            DataLines data = lines[i];
                            retVal += " Dataline Values:" + i + "\n";
                            retVal += " AddlQuoteNo:" + data.AddlQuoteNo + "\n";
                            retVal += " Description:" + data.Description + "\n";
                            retVal += " ItemType:" + data.ItemType + "\n";
                            retVal += " LineNo:" + data.LineNo + "\n";
                            retVal += " LineQty:" + data.LineQty + "\n";
                            retVal += " PartNR:" + data.PartNR + "\n";
                            retVal += " QuoteNo:" + data.QuoteNo + "\n";
                            retVal += " TradePrice:" + data.TradePrice + "\n";
                            retVal += "\n\n";
                        }
                        break;

                    default:
                        // Any other type, including boxed ints such as draftId, falls back to
                        // ToString; for example ("c1", 42) gives " c1 42".
                        retVal += " " + arg.ToString();
                        break;
                }
            }

            return retVal;
        }


        /// <summary>
        /// Every wrapper calls through this getter instead of reading soap, so the null and faulted
        /// checks run on each call. A client in any other state, such as Closed, is returned as it
        /// is.
        /// </summary>
        protected static brilavelPortTypeClient use
        {
            get
            {
                // A faulted client can't be used again, so a new one replaces it.
                if (PCSoap.soap == null || PCSoap.soap.State == CommunicationState.Faulted)
                    return createBrilavelSoap();
                else
                    return PCSoap.soap;
            }
        }



        /// <summary>
        /// The arguments are rendered before the call and again on failure, so a failing call
        /// leaves two log lines with the same argument text.
        /// </summary>
        public static bool verifyPartsUpdate(string clientId, int draftId, int draftItemId)
        {
            try
            {
                Debug.writeLine("Calling verifyPartsUpdate " + PCSoap.convertArgs(clientId, draftId, draftItemId), ErrorLevel.Information, ErrorType.PCSoap);
                return use.verifyPartsUpdate(clientId, draftId, draftItemId);
            }
            catch (Exception e)
            {
                Debug.writeLine("Failed calling verifyPartsUpdate " + PCSoap.convertArgs(clientId, draftId, draftItemId) + " ", ErrorLevel.Error, ErrorType.PCSoap, e);
                // Rethrows after logging, so the caller still receives the failure.
                throw e;
            }
        }

        public static bool updateNewItemLineNo(string clientId, string draftItemId, string newLineNumber)
        {
            try
            {
                Debug.writeLine("Calling updateNewItemLineNo " + PCSoap.convertArgs(clientId, draftItemId, newLineNumber), ErrorLevel.Information, ErrorType.PCSoap);
                return use.updateNewItemLineNo(clientId, draftItemId, newLineNumber);
            }
            catch (Exception e)
            {
                Debug.writeLine("Failed calling updateNewItemLineNo " + PCSoap.convertArgs(clientId, draftItemId, newLineNumber) + " ", ErrorLevel.Error, ErrorType.PCSoap, e);
                throw e;
            }
        }

        public static bool uploadImage(string clientId, int importId, string imageContent)
        {
            try
            {
                // The whole imageContent string is rendered into both the call line and the
                // failure log line.
                Debug.writeLine("Calling UploadImage " + PCSoap.convertArgs(clientId, importId, imageContent), ErrorLevel.Information, ErrorType.PCSoap);
                return use.UploadImage(clientId, importId, imageContent);
            }
            catch (Exception e)
            {
                Debug.writeLine("Failed calling UploadImage " + PCSoap.convertArgs(clientId, importId, imageContent) + " ", ErrorLevel.Error, ErrorType.PCSoap, e);
                throw e;
            }
        }

        public static int sendData(string clientId, HeaderLines header, DataLines[] lines)
        {
            try
            {
                // The header and all data lines are expanded field by field into this log line
                // before the remote call is made.
                Debug.writeLine("Calling SendData " + PCSoap.convertArgs(clientId, header, lines), ErrorLevel.Information, ErrorType.PCSoap);
                return use.SendData(clientId, header, lines);
            }
            catch (Exception e)
            {
                Debug.writeLine("Failed calling SendData " + PCSoap.convertArgs(clientId, header, lines) + " ", ErrorLevel.Error, ErrorType.PCSoap, e);
                throw e;
            }
        }

        public static ConfigData getConfig(string clientId)
        {
            try
            {
                Debug.writeLine("Calling GetConfig " + PCSoap.convertArgs(clientId), ErrorLevel.Information, ErrorType.PCSoap);
                return use.GetConfig(clientId);
            }
            catch (Exception e)
            {
                Debug.writeLine("Failed calling GetConfig " + PCSoap.convertArgs(clientId) + " ", ErrorLevel.Error, ErrorType.PCSoap, e);
                throw e;
            }
        }


        public static string[] getList(string clientId)
        {
            try
            {
                Debug.writeLine("Calling GetList " + PCSoap.convertArgs(clientId), ErrorLevel.Information, ErrorType.PCSoap);
                return use.GetList(clientId);
            }
            catch (Exception e)
            {
                Debug.writeLine("Failed calling GetList " + PCSoap.convertArgs(clientId) + " ", ErrorLevel.Error, ErrorType.PCSoap, e);
                throw e;
            }
        }


        public static bool clearList(string clientId, string[] quoteNumbers)
        {
            try
            {
                Debug.writeLine("Calling ClearList " + PCSoap.convertArgs(clientId, quoteNumbers), ErrorLevel.Information, ErrorType.PCSoap);
                return use.ClearList(clientId, quoteNumbers);
            }
            catch (Exception e)
            {
                Debug.writeLine("Failed calling ClearList " + PCSoap.convertArgs(clientId, quoteNumbers) + " ", ErrorLevel.Error, ErrorType.PCSoap, e);
                throw e;
            }
        }


        /// <summary>
        /// Unlike the other wrappers, this one swallows the exception after logging. A null return
        /// therefore means the call failed, and callers must check for it.
        /// </summary>
        public static string[] getWaitingPurchaseOrderList(string clientId)
        {
            try
            {
                Debug.writeLine("Calling GetWaitingPurchaseOrderList " + PCSoap.convertArgs(clientId), ErrorLevel.Information, ErrorType.PCSoap);
                return use.GetWaitingPurchaseOrderList(clientId);
            }
            catch (Exception e)
            {
                Debug.writeLine("Failed calling GetWaitingPurchaseOrderList " + PCSoap.convertArgs(clientId) + " ", ErrorLevel.Error, ErrorType.PCSoap, e);
            }
            return null;
        }


        /// <summary>
        /// The log lines name the remote GetPurchaseOrders_V2 operation, not this method's name.
        /// </summary>
        public static OrderData_V2 getPurchaseOrders(string clientId, string quoteNumber)
        {
            try
            {
                Debug.writeLine("Calling GetPurchaseOrders_V2 " + PCSoap.convertArgs(clientId, quoteNumber), ErrorLevel.Information, ErrorType.PCSoap);
                return use.GetPurchaseOrders_V2(clientId, quoteNumber);
            }
            catch (Exception e)
            {
                Debug.writeLine("Failed calling GetPurchaseOrders_V2 " + PCSoap.convertArgs(clientId, quoteNumber) + " ", ErrorLevel.Error, ErrorType.PCSoap, e);
                throw e;
            }
        }


        public static bool purchaseOrderSynced(string clientId, string quoteNumber)
        {
            try
            {
                Debug.writeLine("Calling PurchaseOrderSynced " + PCSoap.convertArgs(clientId, quoteNumber), ErrorLevel.Information, ErrorType.PCSoap);
                return use.PurchaseOrderSynced(clientId, quoteNumber);
            }
            catch (Exception e)
            {
                Debug.writeLine("Failed calling PurchaseOrderSynced " + PCSoap.convertArgs(clientId, quoteNumber) + " ", ErrorLevel.Error, ErrorType.PCSoap, e);
                throw e;
            }
        }


        public static PriceUpdate[] fetchAllPriceUpdates(string clientId)
        {
            try
            {
                Debug.writeLine("Calling fetchAllPriceUpdates " + PCSoap.convertArgs(clientId), ErrorLevel.Information, ErrorType.PCSoap);
                return use.fetchAllPriceUpdates(clientId);
            }
            catch (Exception e)
            {
                Debug.writeLine("Failed calling fetchAllPriceUpdates " + PCSoap.convertArgs(clientId) + " ", ErrorLevel.Error, ErrorType.PCSoap, e);
                throw e;
            }
        }


        public static PriceUpdate[] fetchSinglePriceUpdates(string clientId, string quoteNumber)
        {
            try
            {
                Debug.writeLine("Calling fetchSinglePriceUpdates " + PCSoap.convertArgs(clientId, quoteNumber), ErrorLevel.Information, ErrorType.PCSoap);
                return use.fetchSinglePriceUpdates(clientId, quoteNumber);
            }
            catch (Exception e)
            {
                Debug.writeLine("Failed calling fetchSinglePriceUpdates " + PCSoap.convertArgs(clientId, quoteNumber) + " ", ErrorLevel.Error, ErrorType.PCSoap, e);
                throw e;
            }
        }
    }
}
