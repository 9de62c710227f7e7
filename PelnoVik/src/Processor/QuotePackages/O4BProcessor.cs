/*
 * Synchronises quotes, parts, purchase orders and price updates between a local Access database,
 * registered with DB under the key in `database`, and the remote service reached through PCSoap.
 * The constructor registers the database and then adds any missing tracking columns, which must
 * happen before anything else runs. Quote headers and part lines are read out by quote number.
 * Purchase orders fetched remotely are upserted into [Purchase Order] and [Indents]. Remote price
 * updates either insert new [Quotation Parts] rows or overwrite existing ones. The PItemNo counter
 * added at startup is the key that links remote line numbers to local rows across all of these
 * paths; new-line ids are collected in `newLineNumbers` and later reported back by
 * updateLineNumberItems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelnoVik.Processor.Quote;
using PelnoVik.BrilavelService;
using PelnoVik.Database;
using PelnoVik.Soap;
using PelnoVik.Tools;
using PelnoVik.Processor.QuotePackages.O4B;

namespace PelnoVik.Processor.QuotePackages
{
    /// <summary>
    /// Quote package processor for O4B; all database work goes through the shared DB helper using
    /// the `database` key, and all remote work goes through PCSoap with the inherited `hash`.
    /// </summary>
    class O4BProcessor : BaseQuotePackageProcessor
    {
        /// <summary>
        /// Fixed identifier for this package type.
        /// </summary>
        public const int id = 11;
        /// <summary>
        /// Key under which the Access database is registered with DB and which every query in this
        /// class passes back to DB.
        /// </summary>
        protected string database = "O4BDatabase";
        /// <summary>
        /// Maps a remote draft item id to the PItemNo that DB.insert returned for the new
        /// [Quotation Parts] row; filled by writeRemotePriceUpdateNewLine and read by
        /// updateLineNumberItems.
        /// </summary>
        protected Dictionary<string, string> newLineNumbers = new Dictionary<string, string>();
        /// <summary>
        /// Contact text written into both the Ship To and Bill To contact columns of new purchase
        /// orders.
        /// </summary>
        protected string billTo = "";

        public O4BProcessor(string hash, string databasePath, string billTo, int maxImages)
            : base(hash)
        {
            this.billTo = billTo;
            this.maxImages = maxImages;
            // Registration must precede addPItemNoColumn, because that method queries through this
            // key.
            DB.add(database, new MSAccessDatabase(databasePath));

            // Ensures the PItemNo and markup columns exist before any read or write that depends
            // on them.
            this.addPItemNoColumn();
        }

        public override List<BaseQuote> getQuotesToUpdate()
        {
            List<BaseQuote> quotesToReturn = new List<BaseQuote>();

            try
            {
                // Asks the remote service for the quote numbers flagged for update; a null or
                // empty reply yields an empty list.
                string[] quotesToUpdate = PCSoap.getList(this.hash);

                if (quotesToUpdate == null || quotesToUpdate.Length == 0)
                {
                    return new List<BaseQuote>();
                }

                foreach (string quote in quotesToUpdate)
                {
                    quotesToReturn.Add(new BaseQuote(quote));
                }
            }
            catch (Exception e)
            {
                // Failures are logged as warnings and swallowed, so callers see no quotes rather
                // than an exception.
                Debug.writeLine("Getting Quotes To Update Failed: " + e.Message, ErrorLevel.Warning, e);
                return new List<BaseQuote>();
            }

            return quotesToReturn;
        }

        public override void clearQuoteToUpdate(List<BaseQuote> quotesToUpdate)
        {
            if (quotesToUpdate == null || quotesToUpdate.Count == 0)
                return;

            try
            {
                List<string> quoteNumbers = new List<string>();
                foreach (BaseQuote quote in quotesToUpdate)
                {
                    quoteNumbers.Add(quote.getQuoteNumber());
                }

                // Tells the remote service these quote numbers have been handled, so they should
                // no longer be listed.
                PCSoap.clearList(this.hash, quoteNumbers.ToArray());
            }
            catch (Exception e)
            {
                Debug.writeLine("Clearing list of quotes to update Failed: " + e.Message, ErrorLevel.Warning, e);
            }
        }

        public override bool isQuoteNumberValid(BaseQuote quote)
        {
            string query = @"SELECT [Sales Order Number] from Quotations where [Sales Order Number] = '{0}'";
            List<Dictionary<string, string>> results = DB.select(database, query, new object[] { quote.getQuoteNumber() });
            // Valid only when exactly one quotation row carries this number; zero or several rows
            // both count as invalid.
            return results.Count == 1;
        }

        public override HeaderLines getHeaderLine(BaseQuote quote)
        {
            string query = @"SELECT 
                                q.[Registration], 
                                q.[Make], 
                                q.[Model], 
                                q.[Body Type] as BodyType,
                                q.[Nb Doors] as BodyDoors,
                                q.[Colour], 
                                q.[VIN Number] as VIN, 
                                q.[MF Date] as makeMonthYear, 
                                q.[MF Year] as makeYear, 
                                q.[Transmission], 
                                q.[OwnersName],
                                q.[AssName] as EstimatorName,
                                q.[Claim No] as ClaimNo
                             FROM Quotations q
                             WHERE [Sales Order Number] = '{0}';";
            List<Dictionary<string, string>> results = DB.select(database, query, new object[] { quote.getQuoteNumber() });

            // Any count other than one throws, including zero rows, even though the message only
            // mentions duplicates.
            if (results.Count != 1)
            {
                Debug.writeLine("Duplicate quote number found for quote number '" + quote + "'", ErrorLevel.Error);
                throw new Exception("Duplicate quote number found.");
            }

            Dictionary<string, string> line = results[0];
            HeaderLines output = new HeaderLines();
            // Tags the header with the package name and local version, for example "O4B|v"
            // followed by the configured version string.
            output.localAppVersion = "O4B|v" + Config.getVersion();
            output.QuoteNo = quote.getQuoteNumber();
            output.VehColour = line["Colour"];
            output.VehTransmission = line["Transmission"];
            output.EstimatorName = line["EstimatorName"];
            output.ClaimNo = line["ClaimNo"];
            output.VehMake = line["Make"];
            output.VehModel = line["Model"];
            output.VehYear = line["makeYear"];
            output.VINNo = line["VIN"];
            output.CustName = line["OwnersName"];
            output.Rego = line["Registration"];
            output.VehBodyStyle = line["BodyType"];
            // The month is split out of the combined MF Date field; MF Year supplies the year
            // separately.
            output.VehMonth = this.getVehicleMonth(line["makeMonthYear"]);

            // The database has no model number or series, so these are sent as empty strings.
            output.VehModelNo = "";
            output.VehSeries = "";
            return output;
        }

        protected string getVehicleMonth(string monthYear)
        {
            // Takes the part before the first slash: "03/2015" gives "03", a value with no slash
            // such as "2015" is returned whole, and "1/2/2015" (three parts) gives "".
            string[] split = monthYear.Split('/');
            if (split.Length == 2 || split.Length == 1)
                return split[0];

            return "";
        }

        protected string getMaxItemNo(string quoteNumber)
        {
            // iif turns the NULL that MAX gives for a quote with no parts into 0, so a new line
            // starts at item 1.
            string query = @"SELECT 
iif(MAX(ItemNo) is null, 0,MAX(ItemNo))  AS maxItemNo
FROM [Quotation Parts]
where [Sales Order Number] = '{0}';";
            List<Dictionary<string, string>> results = DB.select(database, query, new object[] { quoteNumber });

            if (results.Count == 1)
                return results[0]["maxItemNo"];

            // Falls back to "0" if the select does not return exactly one row; the caller parses
            // this and adds one.
            return "0";
        }

        /// <summary>
        /// Probes each table with a TOP 1 select and uses the failure of that select as the sign
        /// that the columns are missing. For [Quotation Parts], both ALTERs are attempted and their
        /// errors ignored. For [Purchase Order] and [Indents], an ALTER error is not caught and
        /// escapes to the constructor.
        /// </summary>
        protected void addPItemNoColumn()
        {
            string query;
            bool addColumn = false;

            try
            {
                // One probe covers all four columns, so if any one of them is missing both ALTER
                // statements below run.
                query = @"select TOP 1 PItemNo, 
                                    PTypeOfMarkup, 
                                    PDoesListPriceIncludeMarkup, 
                                    PMarkupPercentage from [Quotation Parts]";

                DB.select(this.database, query, new object[] { });
            }
            catch (Exception)
            {
                //PItem No Column not found.
                addColumn = true;
            }

            if (addColumn)
            {
                try
                {
                    // COUNTER gives an auto-numbered PItemNo, which becomes the stable line id
                    // used by getDataLines and the price-update and indent queries.
                    query = @"Alter TABLE [Quotation Parts] add PItemNo COUNTER";
                    DB.select(this.database, query, new object[] { });
                }
                catch (Exception) { }

                try
                {
                    query = @"Alter TABLE [Quotation Parts] add PTypeOfMarkup TEXT(50), 
                                                            PDoesListPriceIncludeMarkup TEXT(50), 
                                                            PMarkupPercentage TEXT(50);";
                    // Markup settings are stored as text and read back later by
                    // calculateMarkUpToggle.
                    DB.select(this.database, query, new object[] { });
                }
                catch (Exception) { }
            }

            try
            {
                query = @"select TOP 1 PItemNo from [Purchase Order]";

                DB.select(this.database, query, new object[] { });
            }
            catch (Exception)
            {
                // Holds the remote poID for each purchase order header, which is why it is text.
                query = @"Alter TABLE [Purchase Order] add PItemNo TEXT(50);";
                DB.select(this.database, query, new object[] { });
            }

            try
            {
                query = @"select TOP 1 PItemNo from [Indents]";

                DB.select(this.database, query, new object[] { });
            }
            catch (Exception)
            {
                // Holds the remote line number for each indent; integer, so indent queries compare
                // it unquoted.
                query = @"Alter TABLE [Indents] add PItemNo INTEGER;";
                DB.select(this.database, query, new object[] { });
            }
        }

        public override DataLines[] getDataLines(BaseQuote quote, string filterPattern)
        {
            List<DataLines> dataLines = new List<DataLines>();

            // Only lines with a positive quantity are sent, in ItemNo order.
            string query = @"SELECT 
                                p.PItemNo,
                                p.Qty, 
                                p.PartType, 
                                p.Description, 
                                p.List, 
                                p.PartNo 
                            FROM [Quotation Parts] p
                            WHERE p.Qty > 0 and [Sales Order Number] = '{0}'
                            order by p.ItemNo asc;";
            List<Dictionary<string, string>> results = DB.select(database, query, new object[] { quote.getQuoteNumber() });

            foreach (Dictionary<string, string> line in results)
            {
                DataLines dataLine = new DataLines();
                dataLine.QuoteNo = quote.getQuoteNumber();
                // The remote line number is PItemNo, not the visible ItemNo, so later price
                // updates and indents can match rows by PItemNo.
                dataLine.LineNo = line["PItemNo"].Trim();
                // This package has no additional quotes, so every line reports "0".
                dataLine.AddlQuoteNo = "0";
                dataLine.LineQty = line["Qty"].Trim();
                dataLine.ItemType = line["PartType"].Trim();
                dataLine.Description = line["Description"].Trim();
                dataLine.TradePrice = line["List"].Trim();
                dataLine.PartNR = line["PartNo"].Trim();
                dataLines.Add(dataLine);
            }

            return dataLines.ToArray();
        }

        public override string getFileFilter(BaseQuote quote)
        {
            // Accepts files of any name and extension.
            return "*.*";
        }

        /// <summary>
        /// For each waiting purchase order id, the full order is fetched and its data lines are
        /// grouped by poID. Each header is then upserted along with its lines and marked as synced.
        /// Any exception aborts the whole loop, leaving later orders for the next run.
        /// </summary>
        public override void syncPurchaseOrders()
        {

            try
            {
                // Created once outside the poId loop, so lines from every fetched order accumulate
                // in the same grouping and headers look up their lines by poID.
                Dictionary<string, List<PurchaseOrderData_V2>> listDataLines = new Dictionary<string, List<PurchaseOrderData_V2>>();

                List<string> poIds = PCSoap.getWaitingPurchaseOrderList(this.hash).ToList();

                foreach (string poId in poIds)
                {
                    OrderData_V2 poInfo = PCSoap.getPurchaseOrders(this.hash, poId);

                    foreach (PurchaseOrderData_V2 data in poInfo.PODataLines_V2)
                    {
                        if (listDataLines.ContainsKey(data.poID))
                        {
                            listDataLines[data.poID].Add(data);
                        }
                        else
                        {
                            List<PurchaseOrderData_V2> partdata = new List<PurchaseOrderData_V2>();
                            partdata.Add(data);
                            listDataLines.Add(data.poID, partdata);
                        }
                    }

                    foreach (PurchaseOrderHeader_V2 header in poInfo.POHeaderLines_V2)
                    {
                        // A purchase order can only be written against an existing job for its
                        // quote.
                        string jobId = this.getJobId(header.quoteNr);

                        if(jobId == null)
                        {
                            // With no job, the service is sent a "noJob" message for this quote
                            // and PO, and the header is skipped; it is not marked as synced.
                            Dictionary<string, string> jsonData = new Dictionary<string, string>();
                            jsonData.Add("hash", hash);
                            jsonData.Add("action", "sendQuoteMessage");
                            jsonData.Add("message", "noJob");
                            jsonData.Add("quoteNumber", header.quoteNr);
                            jsonData.Add("poId", header.poID);

                            string message = JSON.encode(jsonData);
                            // The JSON message travels through getWaitingPurchaseOrderList with a
                            // "JSON:" prefix instead of the hash.
                            PCSoap.getWaitingPurchaseOrderList("JSON:" + message);

                            Debug.writeLine("PO '" + header.quoteNr + "' '" + header.poID + "' Being Skipped for write because of missing Job Number", ErrorLevel.Notice, ErrorType.Unknown);
                            continue;
                        }

                        // The header lookup uses listDataLines[header.poID], which throws if a
                        // header has no data lines; the outer catch then ends the sync.
                        if (!this.PurchaseOrderHeaderExists(jobId, header, listDataLines[header.poID]))
                        {
                            this.writePurchaseOrderHeader(jobId, header, listDataLines[header.poID]);
                        }
                        else
                        {
                            this.writePurchaseOrderHeaderUpdate(jobId, header, listDataLines[header.poID]);
                        }

                        foreach (PurchaseOrderData_V2 dataLine in listDataLines[header.poID])
                        {

                            // Each line is matched by its LineNo against Indents.PItemNo, then
                            // either inserted or updated.
                            if (!this.purchaseOrderDataLineExists(jobId, header, dataLine, listDataLines[header.poID]))
                            {
                                this.writePurchaseOrderDataLine(jobId, header, dataLine, listDataLines[header.poID]);
                            }
                            else
                            {
                                this.writePurchaseOrderDataLineUpdate(jobId, header, dataLine, listDataLines[header.poID]);
                            } 
                        }

                        // Reported per quote number once the header and all its lines have been
                        // written.
                        PCSoap.purchaseOrderSynced(this.hash, header.quoteNr);
                    }
                }

            }
            catch (Exception e)
            {
                Debug.writeLine("Fatal Error: ", ErrorLevel.FatalError, e);
            }
        }

        private string getJobId(string quoteNumber)
        {
            // MAX picks the highest job number when several jobs reference the same quote.
            string query = @"Select MAX(j.jobNo) as jobNo
from [Quotations] q
inner join [Jobs] j on j.QuoteNo = q.[Sales Order Number]
where q.[Sales Order Number] = '{0}'";
            List<Dictionary<string, string>> results = DB.select(database, query, new object[] { quoteNumber });

            if (results.Count == 1)
                return results[0]["jobNo"];

            // Null here makes syncPurchaseOrders skip the header and send the noJob message.
            return null;

        }

        protected Dictionary<string, string> getO4BQuoteLine(string quoteNumber, string lineNumber)
        {
            // Finds the local row for a remote line through PItemNo; ItemNo and List are then
            // copied into the new indent.
            string query = @"select ItemNo, List
from [Quotation Parts] 
where [Sales Order Number] = '{0}' and PItemNo = {1};";
            List<Dictionary<string, string>> results = DB.select(database, query, new object[] { quoteNumber, lineNumber });

            // An empty result makes results[0] throw, so the caller gets an exception when no part
            // row has this PItemNo.
            return results[0];
        }

        protected bool PurchaseOrderHeaderExists(string jobId, PurchaseOrderHeader_V2 header, List<PurchaseOrderData_V2> dataLines)
        {

            // Existence is decided by the remote poID stored in PItemNo, not by the purchase order
            // number; jobId and dataLines are not used here.
            string query = @"select PItemNo from [Purchase Order] where PItemNo = '{0}';";
            List<Dictionary<string, string>> results = DB.select(database, query, new object[] { header.poID });

            return results.Count() > 0;

        }

        /// <summary>
        /// Inserts a purchase order header. {0} is the PO number, {1} the job, {2} the supplier,
        /// {3} the PO date (reused as the approved date), {4} billTo (used for both contacts) and
        /// {5} the poID stored in PItemNo.
        /// </summary>
        protected void writePurchaseOrderHeader(string jobId, PurchaseOrderHeader_V2 header, List<PurchaseOrderData_V2> dataLines)
        {
            string query = @"insert into [Purchase Order] 
([Purchase Order Number], [Purchase Type], [Job Number], [Supplier Number], [PO Date], 
[Inv Date], [Due Date], [Ship To Contact], [Bill To Contact], [Ordered By], 
Terms, FOB, [Ship Date], [Shipped Via], [Approved by], 
[Approved date], [Tax Rate Freight], [Tax Code Freight], [Tax Rate Other], [Tax Code Other], 
Freight, Other, GSTFreight, GSTOther, GSTTotal, 
Received, Paid, [Ship Customer Display], [Bill Customer Display], Comments, 
[Your Ref], [PItemNo])
                                values 
('{0}','Workshop','{1}','{2}','{3}',
null,null,'{4}','{4}','BrilaVel',
'See BrilaVel',null,null,null,null,
'{3}',0,null,0,null,
0,0,0,0,0,
false, false, 1, 1, null,
null, '{5}');";

            // The supplier comes from the first line's JSON description, so an empty line list
            // throws here.
            PurchaseOrderData_V2 firstLine = dataLines[0];
            Dictionary<string, string> descriptionJson = JSON.decode<Dictionary<string, string>>(firstLine.partDescn);

            // DateTime.Parse follows the current culture; the result is normalised to yyyy-MM-dd
            // for the query.
            string tPODate = DateTime.Parse(header.poDate).ToString("yyyy-MM-dd");
            DB.insert(
                database,
                query,
                new object[]
                {
                    header.poNumber,
                    jobId,
                    descriptionJson["accountCode"],
                    tPODate,
                    this.billTo,
                    header.poID
                }
            );

        }

        protected void writePurchaseOrderHeaderUpdate(string jobId, PurchaseOrderHeader_V2 header, List<PurchaseOrderData_V2> dataLines)
        {
            // Placeholder {0} is the poID and {1} the true/false literal for Received.
            string query = @"update [Purchase Order] set [Received] = {1} where [PItemNo] = '{0}';";

            // The order counts as received only if every line satisfies ordered == supplied +
            // credited. For example, 5 ordered with 3 supplied and 2 credited counts as received,
            // while 5, 3 and 1 does not. An empty list stays "true".
            string receivedString = "true";
            foreach(PurchaseOrderData_V2 dataLine in dataLines)
            {
                if(int.Parse(dataLine.qtyOrdered) != int.Parse(dataLine.qtySupplied) + int.Parse(dataLine.qtyCredited))
                {
                    receivedString = "false";
                    break;
                }                
            }

            DB.update(
                database,
                query,
                new object[]
                {
                    header.poID,
                    receivedString
                }
            );

        }

        protected bool purchaseOrderDataLineExists(string jobId, PurchaseOrderHeader_V2 header, PurchaseOrderData_V2 dataLine, List<PurchaseOrderData_V2> dataLines)
        {
            // The match is unquoted because Indents.PItemNo is an INTEGER column.
            string query = @"select PItemNo from [Indents] where PItemNo = {0};";
            List<Dictionary<string, string>> results = DB.select(database, query, new object[] { dataLine.LineNo });

            return results.Count() > 0;
        }

        /// <summary>
        /// Maps the quote line's stored markup settings to a code. "ListEqualsDealerList" gives
        /// "1". "ListEqualsCostPlusPercentage" gives "2" for 10% and "3" for 20%, after truncating
        /// the float, so "10.9" still gives "2". Any other combination, or a PItemNo that does not
        /// match exactly one row, gives "4".
        /// </summary>
        public string calculateMarkUpToggle(string jobId, PurchaseOrderHeader_V2 header, PurchaseOrderData_V2 dataLine, List<PurchaseOrderData_V2> dataLines)
        {
            string query = @"select PTypeOfMarkup, PDoesListPriceIncludeMarkup, PMarkupPercentage from [Quotation Parts] WHERE [PItemNo] = {0};";
            List<Dictionary<string, string>> results = DB.select(database, query, new object[] { dataLine.LineNo});

            if (results.Count != 1)
                return "4";

            Dictionary<string, string> res = results[0];
            string tMarkupType = res["PTypeOfMarkup"];
            string tMarkupPercentage = res["PMarkupPercentage"];
            switch (tMarkupType)
            {
                case "ListEqualsDealerList": return "1";
                case "ListEqualsCostPlusPercentage":
                    switch ((int)float.Parse(tMarkupPercentage)) {
                        case 10: return "2";
                        case 20: return "3";
                    }
                    return "4";
            }

            return "4";
        }

        /// <summary>
        /// The query only checks that exactly one quote part matches; the rate itself comes from
        /// the line's JSON prices as (list − cost) / cost. For example, list 150 and cost 100 gives
        /// "0.5". A zero cost, or no matching row, gives "0".
        /// </summary>
        public string calculateMarkUpRate(string jobId, PurchaseOrderHeader_V2 header, PurchaseOrderData_V2 dataLine, List<PurchaseOrderData_V2> dataLines)
        {
            string query = @"select PTypeOfMarkup, PDoesListPriceIncludeMarkup, PMarkupPercentage from [Quotation Parts] WHERE [PItemNo] = {0};";
            List<Dictionary<string, string>> results = DB.select(database, query, new object[] { dataLine.LineNo });

            if (results.Count != 1)
                return "0";

            Dictionary<string, string> descriptionJson = JSON.decode<Dictionary<string, string>>(dataLine.partDescn);
            double listExtendedPrice = double.Parse(descriptionJson["listPriceExtendedByQty"]);
            double costExtendedPrice = double.Parse(descriptionJson["costPriceExtendedByQty"]);
            if (costExtendedPrice == 0)
                return "0";
            return ((listExtendedPrice - costExtendedPrice) / costExtendedPrice).ToString();
        }

        protected void writePurchaseOrderDataLineUpdate(string jobId, PurchaseOrderHeader_V2 header, PurchaseOrderData_V2 dataLine, List<PurchaseOrderData_V2> dataLines)
        {
            // Ordered and Supplied are Access yes/no flags, set from whether the respective
            // quantity is above zero.
            string qtyOrderedBool = "false";
            if (int.Parse(dataLine.qtyOrdered) > 0)
                qtyOrderedBool = "true";

            string qtySupplierBool = "false";
            if (int.Parse(dataLine.qtySupplied) > 0)
                qtySupplierBool = "true";

            string poDate = header.poDate;
            Debug.writeLine("PODate Date is '" + poDate + "'", ErrorLevel.Audit, ErrorType.Unknown);
            // Unlike the insert path, this parse requires an exact yyyy-MM-dd input and throws on
            // any other shape.
            poDate = System.DateTime.ParseExact(poDate, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture).ToString("yyyy-MM-dd");

            string tInvDate = dataLine.dateReceived;
            Debug.writeLine("Invoice Date is '" + tInvDate + "'", ErrorLevel.Audit, ErrorType.Unknown);
            // dateReceived arrives as dd/MM/yyyy; an empty value becomes the unquoted NULL
            // literal.
            if (tInvDate != "")
                tInvDate = "'" + System.DateTime.ParseExact(tInvDate, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture).ToString("yyyy-MM-dd") + "'";
            else
                tInvDate = "NULL";

            string markUpToggle = this.calculateMarkUpToggle(jobId, header, dataLine, dataLines);
            string markUpRate = this.calculateMarkUpRate(jobId, header, dataLine, dataLines);
            Dictionary<string, string> descriptionJson = JSON.decode<Dictionary<string, string>>(dataLine.partDescn);
            // The invoice date is concatenated directly into the text because it already carries
            // its quotes or is NULL; the template does not reference slot {8}, so the markup
            // values stay at {9} and {10} to match the array positions.
            string query = @"update [Indents] set 
                                [Cost] = {1},
                                [List] = {2},
                                [Description] = '{3}',
                                [PartNo] = '{4}',
                                [Ordered] = {5}, 
                                [Supplied] = {6},
                                [OrderDate] = '{7}',
                                [InvoiceDate] = " + tInvDate + @",
                                [MarkUpToggle] = {9}, 
                                [MarkUpRate] = {10}
                                
                                where PItemNo = {0};";

            DB.update(
            database,
            query,
                new object[]
                {
                    dataLine.LineNo, 
                    dataLine.partCost,
                    dataLine.partRetail,
                    descriptionJson["partDescn"],
                    dataLine.partNr,
                    qtyOrderedBool,
                    qtySupplierBool,
                    poDate,
                    tInvDate,
                    markUpToggle,
                    markUpRate
                }
            );

        }

        /// <summary>
        /// Inserts a new indent for a remote line. {3} is the quote line's ItemNo, reused as
        /// ParentItemNo. {8} is the part cost, used for both OrigCost and Cost. {9} and {10} are
        /// the quote line's List, used for List and Retail. {14} is the remote LineNo, stored in
        /// PItemNo.
        /// </summary>
        private void writePurchaseOrderDataLine(string jobId, PurchaseOrderHeader_V2 header, PurchaseOrderData_V2 dataLine, List<PurchaseOrderData_V2> dataLines)
        {
            // Throws before anything is written if the quote has no part with this PItemNo.
            Dictionary<string, string> quoteLine = this.getO4BQuoteLine(header.quoteNr, dataLine.LineNo);
            Dictionary<string, string> descriptionJson = JSON.decode<Dictionary<string, string>>(dataLine.partDescn);

            string query = @"insert into Indents
(
[JobNo], [OrderDate], [OrderNo], [ItemNo], [Qty], 
[Description], [Supplier],  [PartNo], [OrigCost], [Cost],
[List], [Retail], [Ordered], [Supplied], [Sales Order Number],

[MarkUpToggle], [MarkUpRate], [MarkUpAmt], [Discount], [Tag],
[ParentItemNo], [InvoiceNo], [InvoiceDate], [TaxRate], [TaxCode],
[Processed], [GSTSelector], [GSTRate], [Reason for Credit], [Excl from Invoice],
[AcctOwner],[PItemNo]
)
values
(
'{0}','{1}','{2}',{3},{4},
'{5}','{6}','{7}',{8},{8},
{9},{10},{11},{12},'{13}',

{17}, {18}, 0, 0, false,
{3}, '{15}', {16}, 0.1, 'NCG',
true, 0, 0.1, null, false,
false,{14});";

            string qtyOrderedBool = "false";
            if (int.Parse(dataLine.qtyOrdered) > 0)
                qtyOrderedBool = "true";

            string qtySupplierBool = "false";
            if (int.Parse(dataLine.qtySupplied) > 0)
                qtySupplierBool = "true";

            string poDate = header.poDate;
            // Parsed with the current culture here, not with the exact format used by the update
            // path.
            poDate = DateTime.Parse(poDate).ToString("yyyy-MM-dd");

            string tInvDate = dataLine.dateReceived;
            // Passed as {16}, which the template leaves unquoted because the value already
            // includes quotes or is NULL.
            if (tInvDate != "")
                tInvDate = "'" + System.DateTime.ParseExact(tInvDate, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture).ToString("yyyy-MM-dd") + "'";
            else
                tInvDate = "NULL";

            string markUpToggle = this.calculateMarkUpToggle(jobId, header, dataLine, dataLines);
            string markUpRate = this.calculateMarkUpRate(jobId, header, dataLine, dataLines);

            DB.insert(
                database,
                query,
                new object[]
                {
                    jobId,
                    poDate,
                    header.poNumber,
                    quoteLine["ItemNo"],
                    dataLine.qtyOrdered,
                    maxLengthString(descriptionJson["partDescn"], 50),
                    maxLengthString(descriptionJson["supplierName"], 50),
                    dataLine.partNr,
                    dataLine.partCost,
                    quoteLine["List"],
                    quoteLine["List"],
                    qtyOrderedBool,
                    qtySupplierBool,
                    dataLine.quoteNr,
                    dataLine.LineNo,
                    dataLine.supplierInvNr,
                    tInvDate,
                    markUpToggle,
                    markUpRate
                }
            );
        }


        /// <summary>
        /// Reports each new line's PItemNo back against its draft id. Entries are not removed here,
        /// so each call resends every mapping this instance has collected.
        /// </summary>
        public override void updateLineNumberItems()
        {
            foreach (string draftItemId in newLineNumbers.Keys)
            {
                string newQuoteLineItemNo = newLineNumbers[draftItemId];
                PCSoap.updateNewItemLineNo(this.hash, draftItemId, newQuoteLineItemNo);
            }
        }

        //this function assumes BrilaVel Naming Standards
        protected string translateBrilaVelItemType(string partNumber, string brilavelItemType)
        {
            // Checks the part number first for a type word. For example, "Genuine" gives "OEM". A
            // real part number falls through to the item-type switch, where "AftM" gives "AM";
            // anything unmatched there gives "OEM".
            switch (partNumber)
            {
                case "Used":
                    return "U";
                case "Parallel":
                    return "NG";
                case "Reconditioned":
                    return "RCD";
                case "Genuine":
                    return "OEM";
                case "Exchange":
                    return "EX";
                case "Second Hand":
                    return "SH";
                default: break;
            }

            switch (brilavelItemType)
            {
                case "Used":
                    return "U";
                case "AftM":
                    return "AM";
                case "Reco":
                    return "RCD";
                default: break;
            }

            return "OEM" ;//no match found, so fall back to the default part type
        }

        protected void writeRemotePriceUpdateNewLine(O4BPriceUpdate priceUpdate)
        {
            string query = @"insert into [Quotation Parts] 
([Sales Order Number], ItemNo, Qty, PartType, 
Description, [Assessor Note], RollFwd, PartNo, 
Cost, List, [Orig List], TaxRate, 
TaxCode, Tag, AItemNo, Category,
PTypeOfMarkup, PDoesListPriceIncludeMarkup, PMarkupPercentage)
values
('{0}','{1}',{2},'{3}',
'{4}',null,false,'{5}',
{6},{7},{7},0.1,
'GST',false,0,null,
'{8}','{9}','{10}')";

            // The next ItemNo is one past the quote's current maximum; for example, a maximum of 7
            // gives 8, and a quote with no parts gives 1.
            int maxItemLineNo = int.Parse(this.getMaxItemNo(priceUpdate.quoteNumber)) + 1;
            // The value DB.insert returns is stored as this line's PItemNo.
            int pItemId = DB.insert(
                database,
                query,
                new object[]
                {
                    priceUpdate.quoteNumber,
                    maxItemLineNo.ToString(),
                    priceUpdate.quantityRequested,
                    this.translateBrilaVelItemType(priceUpdate.insurerPartNumber, priceUpdate.itemType),
                    priceUpdate.partDescription,
                    priceUpdate.insurerPartNumber,//partnumber
                    priceUpdate.costPrice,//cost
                    priceUpdate.insurerListPrice,//list
                    priceUpdate.typeOfMarkup,
                    priceUpdate.doesListPriceIncludeMarkup,
                    priceUpdate.markupPercentage
                });

            // Dictionary.Add throws if the same draft item id arrives twice during this instance's
            // lifetime.
            this.newLineNumbers.Add(priceUpdate.draftItemId, pItemId.ToString());

        }

        /// <summary>
        /// Overwrites an existing part line, matched by PItemNo, which is the LineNo that
        /// getDataLines reported to the service; [Orig List] is set from the List column as part of
        /// the same statement.
        /// </summary>
        protected void writeRemotePriceUpdates(O4BPriceUpdate priceUpdate)
        {      
            string query = @"UPDATE [Quotation Parts]
                                SET
                                    Qty = {1},
                                    PartType = '{2}',
                                    [Description] = '{3}',
                                    PartNo = '{4}',
                                    List = {5},
                                    [Orig List] = List,
                                    Cost = {6},
                                    PTypeOfMarkup = '{7}', 
                                    PDoesListPriceIncludeMarkup = '{8}', 
                                    PMarkupPercentage = '{9}'                         
                            WHERE [PItemNo] = {0};";           

            DB.update(
                database,
                query,
                new object[]
                {
                    priceUpdate.lineNumber,//line
                    priceUpdate.quantityRequested,//Qty
                    this.translateBrilaVelItemType(priceUpdate.insurerPartNumber, priceUpdate.itemType),
                    priceUpdate.partDescription,
                    priceUpdate.insurerPartNumber,//partnumber
                    priceUpdate.insurerListPrice,//list
                    priceUpdate.costPrice,//cost
                    priceUpdate.typeOfMarkup,
                    priceUpdate.doesListPriceIncludeMarkup,
                    priceUpdate.markupPercentage
                }
            );
        }

        public override void sendAccountsList()
        {
            // Sends at most 500 active suppliers, each mapped to a name and creditor code.
            string query = @"SELECT top 500 [Supplier Number] as supplierNumber, [Supplier Name] as supplierName FROM Suppliers WHERE Active = true;";
            List<Dictionary<string, string>> results = DB.select(database, query, new object[] {});

            List<Dictionary<string, string>> companies = new List<Dictionary<string, string>>();
            foreach (Dictionary<string, string> result in results)
            {
                Debug.writeLine("Found company, name: " + result["supplierName"] + " code: " + result["supplierNumber"],
                    ErrorLevel.Information, ErrorType.Unknown);
                Dictionary<string, string> company = new Dictionary<string, string>();
                company.Add("name", result["supplierName"]);
                company.Add("creditorCode", result["supplierNumber"]);

                companies.Add(company);
            }

            Dictionary<string, object> jsonObject = new Dictionary<string, object>();
            jsonObject.Add("hash", this.hash);
            jsonObject.Add("action", "accountsList");
            jsonObject.Add("companies", companies);
            

            string json = JSON.encode(jsonObject);
            // Sent through the same "JSON:"-prefixed channel as the noJob message.
            PCSoap.getWaitingPurchaseOrderList("JSON:" + json);
        }

        public override void mergePriceUpdates()
        {
            List<PriceUpdate> updates = PCSoap.fetchAllPriceUpdates(hash).ToList();

            if (updates.Count == 0)
                return;

            foreach (PriceUpdate priceUpdateRaw in updates)
            {
                O4BPriceUpdate priceUpdate = new O4BPriceUpdate(priceUpdateRaw);
                // A LineNo of -1 marks a line that does not exist locally yet and must be
                // inserted; any other value is treated as an existing PItemNo. A non-numeric
                // LineNo throws and stops the remaining updates.
                if (int.Parse(priceUpdateRaw.LineNo) == -1)
                    this.writeRemotePriceUpdateNewLine(priceUpdate);
                else
                    this.writeRemotePriceUpdates(priceUpdate);
            }
        }
    }
}
