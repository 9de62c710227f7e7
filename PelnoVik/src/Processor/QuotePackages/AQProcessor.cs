/*
 * Bridges a local estimating system's .mdb databases and a remote parts service reached through
 * PCSoap. Quote headers and part lines are read from ovd and qtet for upload. Waiting purchase
 * orders are pulled down: each line's order status goes into qtet, invoices are upserted into
 * JobPart, order and receipt totals go into PartLog, and the ovd summary is recomputed. Remote
 * price updates change or insert qtet lines, after which QteTotal and ovd totals are rebuilt.
 * Per-line status flags build up in statusUpdates under the current poId/draftId key and are sent
 * whenever that key changes or a batch ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;
using PelnoVik.Processor.Quote;
using PelnoVik.Tools;
using PelnoVik.Soap;
using PelnoVik.BrilavelService;
using PelnoVik.Database;
using PelnoVik.Processor.QuotePackages.AQ;

namespace PelnoVik.Processor.QuotePackages
{
    /// <summary>
    /// The constructor registers six databases under hash-suffixed aliases. Every other method
    /// reaches them through those alias fields, and poId, draftId and statusUpdates carry the
    /// status batch from one call to the next.
    /// </summary>
    class AQProcessor : BaseQuotePackageProcessor
    {
        public const int id = 2;

        /// <summary>
        /// Each pair holds a DB alias (a prefix plus the hash) and the file it points to. Appending
        /// the hash keeps aliases distinct between processors built with different hashes.
        /// </summary>
        public String AQQTEDatabase = "";
        public String AQQTEDatabasePath = "";

        public String AQQTETDatabase = "";
        public String AQQTETDatabasePath = "";

        public String PartLogDatabase = "";
        public String PartLogDatabasePath = "";

        public String AQESTTOTDatabase = "";
        public String AQESTTOTDatabasePath = "";

        public String InvoiceDatabase = "";
        public String InvoiceDatabasePath = "";

        public String AQCreditorsDatabase = "";
        public String AQCreditorsDatabasePath = "";

        /// <summary>
        /// Key of the status batch now in statusUpdates. addQuotePackageStatusFlag flushes the
        /// batch when either value changes, and sendQuotePackageStatusValues resets both to null
        /// after a successful send.
        /// </summary>
        protected String poId = null;
        protected String draftId = null;
        /// <summary>
        /// One dictionary per draft item, with keys draftItemId, newStatusFlag and oldStatusFlag.
        /// getStoredLineStatus and hasOldLineStatus read it back.
        /// </summary>
        protected List<Dictionary<String,String>> statusUpdates = new List<Dictionary<string, string>>();

        /// <summary>
        /// All six .mdb files sit in the same directory as databasePath. For example, a
        /// databasePath of C:\data\main.mdb gives C:\data\aqqte.mdb, C:\data\aqqtet.mdb and so on.
        /// </summary>
        public AQProcessor(String hash, String databasePath, String imagesPath, int maxImages ) : base(hash)                   
        {
            this.imagesPath = imagesPath;
            this.maxImages = maxImages;

            // A bare file name with no directory gives an empty string here, so every built path
            // then begins with the separator.
            String newPath = Path.GetDirectoryName(databasePath);

            AQQTEDatabase = "aqqte" + hash;
            AQQTEDatabasePath = newPath + Path.DirectorySeparatorChar + "aqqte.mdb";
            DB.add(AQQTEDatabase, new MSAccessDatabase(AQQTEDatabasePath));

            AQQTETDatabase = "aqqtet" + hash;
            AQQTETDatabasePath = newPath + Path.DirectorySeparatorChar + "aqqtet.mdb";
            DB.add(AQQTETDatabase, new MSAccessDatabase(AQQTETDatabasePath));

            PartLogDatabase = "partLog" + hash;
            PartLogDatabasePath = newPath + Path.DirectorySeparatorChar + "AQPartLog.mdb";
            DB.add(PartLogDatabase, new MSAccessDatabase(PartLogDatabasePath));

            AQESTTOTDatabase = "aqesttot" + hash;
            AQESTTOTDatabasePath = newPath + Path.DirectorySeparatorChar + "aqesttot.mdb";
            DB.add(AQESTTOTDatabase, new MSAccessDatabase(AQESTTOTDatabasePath));

            InvoiceDatabase = "aqjobet2" + hash;
            InvoiceDatabasePath = newPath + Path.DirectorySeparatorChar + "aqjobet2.mdb";
            DB.add(InvoiceDatabase, new MSAccessDatabase(InvoiceDatabasePath));

            AQCreditorsDatabase = "aqcred" + hash;
            AQCreditorsDatabasePath = newPath + Path.DirectorySeparatorChar + "aqcred.mdb";
            DB.add(AQCreditorsDatabase, new MSAccessDatabase(AQCreditorsDatabasePath));
        }

        /// <summary>
        /// Reads every CompanyDetails row from the creditors database and renames the columns to
        /// name, creditorCode and glCode. It then posts them as an accountsList action.
        /// </summary>
        public override void sendAccountsList()
        {
            string selectCompanySQL = "Select CompanyCode, CompanyName, GLCode from CompanyDetails";
            List<Dictionary<String, String>> companyDetails = DB.select(this.AQCreditorsDatabase, selectCompanySQL);
            List<Dictionary<String, String>> resultActions = new List<Dictionary<String, String>>();
            foreach (Dictionary<String, String> result in companyDetails)
            {
                Debug.writeLine("Found company, name: " + result["CompanyName"] + " code: " + result["CompanyCode"] + " GLCode: " + result["GLCode"], ErrorLevel.Information, ErrorType.Unknown);
                Dictionary<String, String> data = new Dictionary<String, String>();
                data.Add("name", result["CompanyName"]);
                data.Add("creditorCode", result["CompanyCode"]);
                data.Add("glCode", result["GLCode"]);
                resultActions.Add(data);
            }

            // The payload goes through the same call that fetches the waiting order list, marked
            // by a "JSON:" prefix. The value that call returns is ignored.
            var dict = new Dictionary<String, Object>();
            dict.Add("hash", hash);
            dict.Add("action", "accountsList");
            dict.Add("companies", resultActions);
            PCSoap.getWaitingPurchaseOrderList("JSON:"+JSON.encode(dict));
        }

        /// <summary>
        /// True when at least one ovd row has this Est_no. Unlike most other queries here, the
        /// quote number is not passed through sqlNumber first.
        /// </summary>
        public override bool isQuoteNumberValid(BaseQuote quote)
        {
            String sql = @"SELECT 
                                ovd.Est_no
                            FROM ovd
                            WHERE ovd.Est_no={0};";

            List<Dictionary<String, String>> results = DB.select(AQQTEDatabase, sql, quote.getQuoteNumber());
            return !(results.Count==0);
        }

        /// <summary>
        /// Fills the month and year fields in place and returns the same header. "03/2015" gives
        /// month "03", year "2015" and model number "2015". "2015" alone lands in VehMonth with
        /// year and model left empty. Three or more parts, or a null Year (whose
        /// NullReferenceException is caught), clear all three fields.
        /// </summary>
        protected HeaderLines parseHeaderDateDetails(HeaderLines header, Dictionary<string, string> row)
        {
            String year = row["Year"];
            List<String> dateDetails;
            try
            {
                dateDetails = year.Split('/').ToList();
            }
            catch(Exception ex)
            {
                dateDetails = new List<string>();
            }

            if (dateDetails.Count == 2)
            {
                header.VehMonth = dateDetails[0].Trim();
                header.VehYear = dateDetails[1].Trim();
                header.VehModelNo = header.VehYear;
            }
            else if (dateDetails.Count == 1)
            {
                header.VehMonth = dateDetails[0].Trim();
                header.VehYear = "";
                header.VehModelNo = "";
            }
            else
            {
                header.VehMonth = "";
                header.VehYear = "";
                header.VehModelNo = "";
            }
            return header;
        }

        /// <summary>
        /// Splits Vehicle on spaces and drops empty tokens. "Toyota Corolla Hatch" gives make
        /// Toyota, model Corolla and body Hatch. With four tokens the fourth is dropped and the
        /// series stays empty. With five or more, the third token is the series, the fourth is the
        /// body, and the rest are dropped. A null Vehicle falls into case 0.
        /// </summary>
        protected HeaderLines parseHeaderVehicleDetails(HeaderLines header, Dictionary<string, string> row)
        {
            String vehicle = row["Vehicle"];
            List<String> vehicleDetails;
            try
            {
                vehicleDetails = vehicle.Split(new char[1] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }
            catch (Exception ex)
            {
                vehicleDetails = new List<string>();
            }

            switch (vehicleDetails.Count)
            {
                case 0:
                    header.VehMake = "";
                    header.VehModel = "";
                    header.VehSeries = "";
                    header.VehBodyStyle = "";
                    break;
                case 1:
                    header.VehMake = vehicleDetails[0].Trim();
                    header.VehModel = "";
                    header.VehSeries = "";
                    header.VehBodyStyle = "";
                    break;
                case 2:
                    header.VehMake = vehicleDetails[0].Trim();
                    header.VehModel = vehicleDetails[1].Trim();
                    header.VehSeries = "";
                    header.VehBodyStyle = "";
                    break;
                case 3:
                    header.VehMake = vehicleDetails[0].Trim();
                    header.VehModel = vehicleDetails[1].Trim();
                    header.VehSeries = "";
                    header.VehBodyStyle = vehicleDetails[2].Trim();
                    break;
                case 4:
                    header.VehMake = vehicleDetails[0].Trim();
                    header.VehModel = vehicleDetails[1].Trim();
                    header.VehSeries = "";
                    header.VehBodyStyle = vehicleDetails[2].Trim();
                    break;
                default:
                    header.VehMake = vehicleDetails[0].Trim();
                    header.VehModel = vehicleDetails[1].Trim();
                    header.VehSeries = vehicleDetails[2].Trim();          
                    header.VehBodyStyle = vehicleDetails[3].Trim();
                    break;
            }
            return header;
        }

        /// <summary>
        /// Builds the upload header from the single ovd row for the quote. Any row count other than
        /// one, including zero, raises the same exception.
        /// </summary>
        public override HeaderLines getHeaderLine(BaseQuote quote)
        {
            String sql = @"SELECT
                                ovd.Est_no,
                                ovd.Year,
                                ovd.Vehicle,
                                ovd.Model,
                                ovd.Transmission,
                                ovd.Color,
                                ovd.Vin,
                                ovd.Claim_no,
                                ovd.Est_by,
                                ovd.Owner,
                                ovd.Rego
                            FROM ovd
                            WHERE ovd.Est_no={0};";

            List<Dictionary<String, String>> results = DB.select(AQQTEDatabase, sql, quote.getQuoteNumber());
            if (results.Count != 1)
            {
                Debug.writeLine("Duplicate quote number found for quote number '" + quote + "'", ErrorLevel.Error);
                throw new Exception("Duplicate quote number found.");
            }
            Dictionary<String, String> row = results[0];

            HeaderLines header = new HeaderLines();
         
            header.localAppVersion = "AQ|v" + Config.getVersion();
            header.QuoteNo = quote.getQuoteNumber();
            // Both parse helpers change header in place, so their return values are not needed.
            // The model number they set is overwritten two lines later by the Model column.
            parseHeaderDateDetails(header, row);
            parseHeaderVehicleDetails(header, row);
            header.VehTransmission = row["Transmission"];
            header.VehModelNo = row["Model"];
            header.VehColour = row["Color"];
            header.VINNo = row["Vin"];
            header.ClaimNo = row["Claim_no"];
            header.EstimatorName = row["Est_by"];
            header.CustName = row["Owner"];       
            header.Rego = row["Rego"];            
          
            return header;
        }

        /// <summary>
        /// Only lines with Part_cc = 'Y' are returned, in the order the database yields them.
        /// Part_cc_ln is aliased to ItemType, and every column passes through cleanString.
        /// </summary>
        public override DataLines[] getDataLines(BaseQuote quote, String filterPattern)
        {
            List<DataLines> dataLines = new List<DataLines>();

            String sql = @"SELECT 
qtet.LnSeq, 
qtet.Supp_no, 
qtet.Part_Qty, 
qtet.Part_cc_ln AS ItemType, 
qtet.Desp, 
qtet.Part_list, 
qtet.Part_no 
FROM qtet 
WHERE Est_no = {0} AND Part_cc = 'Y';";

            List<Dictionary<String, String>> rows = DB.select(AQQTETDatabase, sql, quote.getQuoteNumber());
            foreach (Dictionary<String, String> row in rows)
            {
                DataLines dataLine = new DataLines();
                dataLine.QuoteNo = quote.getQuoteNumber();
                dataLine.LineNo = cleanString(row["LnSeq"]);
                dataLine.AddlQuoteNo = cleanString(row["Supp_no"]);
                dataLine.LineQty = cleanString(row["Part_Qty"]);
                dataLine.ItemType = cleanString(row["ItemType"]);
                dataLine.Description = cleanString(row["Desp"]);
                dataLine.TradePrice = cleanString(row["Part_list"]);
                dataLine.PartNR = cleanString(row["Part_no"]);

                dataLines.Add(dataLine);
            }
 
            return dataLines.ToArray();
        }

        /// <summary>
        /// Null or empty input gives "". Otherwise each pair of backslash characters becomes "//"
        /// and the result is trimmed, so "A\\B " becomes "A//B", while a single backslash is left
        /// as it is.
        /// </summary>
        private String cleanString(string trimStr)
        {
            if (trimStr == "" || trimStr == null)
                return "";
            trimStr = trimStr.Replace("\\\\", "//");
            return trimStr.Trim();
        }

        /// <summary>
        /// Quote 1234 gives the pattern "1234.*".
        /// </summary>
        public override string getFileFilter(BaseQuote quote)
        {
            return quote.getQuoteNumber() + ".*";
        }

        /// <summary>
        /// Derives the PartLog OrderNo from the PO number. For a credit, "PO12(CR3)" gives 3, and
        /// no "(CR" marker or an empty remainder gives 0. For other orders, "PO12-4" gives 4, and
        /// any count of dash-separated parts other than two gives 0. A non-numeric remainder makes
        /// int.Parse throw FormatException.
        /// </summary>
        protected int getVersion(PurchaseOrderHeader_V2 header)
        { 
            String version = "0";
            if (header.isCredit == "1")
            {
                int offset = header.poNumber.LastIndexOf("(CR");
                if (offset != -1)
                {
                    String vers = header.poNumber.Substring(offset);
                    vers = vers.Replace("(CR", "");
                    vers = vers.Replace(")", "");
                    if(vers!="") 
                        version = vers;
                }
            }
            else
            {
                var parts = header.poNumber.Split('-').ToList();
                if (parts.Count == 2)
                {
                    try
                    {
                        version = parts[1];
                    }
                    catch (Exception e) { }
                }
            }

            return int.Parse(version);
        }

        /// <summary>
        /// A PartLog row is identified by Est_no, OrderNo and TransType together, so one order can
        /// hold separate ORD, REC and RTN rows.
        /// </summary>
        protected bool partLogExists(PurchaseOrderHeader_V2 header, String orderNumber, String transactionType)
        {
            String partLogSQLExists = "SELECT * FROM PartLog where Est_no = {0} and OrderNo = {1} and TransType = '{2}'";
            List<Dictionary<String, String>> results = DB.select(this.PartLogDatabase, partLogSQLExists, sqlNumber(header.quoteNr), orderNumber, transactionType);
            return results.Count > 0;
        }

        /// <summary>
        /// OrdType is always written as "PAR". header.quoteNr is checked by sqlNumber and throws
        /// FormatException if it is not numeric.
        /// </summary>
        protected void createPartLog(PurchaseOrderHeader_V2 header, String orderNumber, String accountCode, String supplierName, String poDate, String transactionType, String purchaseOrderLineCount, String totalCost, String supplierInvoiceNumberListString)
        {
            String partLogSQLInsert =
@"INSERT INTO PartLog 
(Est_No, OrderNo,CompanyCode,CompanyName,
OrderDate,OrdType,TransType,OrdQty,
InvTot,sInvNum) 
VALUES 
({0},{1},'{2}','{3}',
'{4}','{5}','{6}',{7},
{8},'{9}');";                                
            DB.insert(this.PartLogDatabase, partLogSQLInsert, sqlNumber(header.quoteNr), orderNumber, accountCode, supplierName, poDate, "PAR", transactionType, purchaseOrderLineCount, totalCost, supplierInvoiceNumberListString);
        }

        /// <summary>
        /// Placeholder {4} appears both in SET and WHERE, so only the row of that TransType is
        /// matched and its TransType is rewritten with the same value. The UPDATE is issued through
        /// DB.insert.
        /// </summary>
        protected void updatePartLog(PurchaseOrderHeader_V2 header, String orderNumber, String accountCode, String supplierName, String poDate, String transactionType, String purchaseOrderLineCount, String totalCost, String supplierInvoiceNumberListString)
        {
            String partLogSQLUpdate = @"UPDATE PartLog SET
CompanyCode = '{0}',
CompanyName = '{1}',
OrderDate = '{2}',
OrdType = '{3}',
TransType = '{4}',
OrdQty = {5},
InvTot = {6},
sInvNum = '{7}'
WHERE Est_No = {8} and OrderNo = {9} and TransType = '{4}' ";
            DB.insert(this.PartLogDatabase, partLogSQLUpdate, accountCode, supplierName, poDate, "PAR", transactionType, purchaseOrderLineCount.ToString(), totalCost, supplierInvoiceNumberListString, sqlNumber(header.quoteNr), orderNumber);
        }
        /// <summary>
        /// Rebuilds the ovd order summary from every PartLog row of the quote, so it must run after
        /// processPartLog has written this order's rows.
        /// </summary>
        protected void updateOVD(PurchaseOrderHeader_V2 header, String poDate, string supplierName)
        {
            // The subquery finds the latest OrderDate per TransType. The outer query sums OrdQty
            // per TransType and pairs that sum with the date.
            String partLogSQLLookForPackageDate = 
@"SELECT 
p.TransType,            
SUM(p.OrdQty) as cntItems,
dd.myDate
FROM Partlog p 
INNER JOIN      
(
SELECT 
p2.TransType, 
MAX(p2.OrderDate) as myDate
FROM PartLog p2 
WHERE p2.Est_no = {0}  
GROUP BY p2.TransType
) dd ON dd.TransType = p.TransType 
WHERE Est_no = {0}
GROUP BY p.TransType, dd.myDate ";
            List<Dictionary<String, string>> packageDates = DB.select(this.PartLogDatabase, partLogSQLLookForPackageDate, sqlNumber(header.quoteNr));

            int orderedQty = 0;
            int receivedQty = 0;
            int returnedQty = 0;

            // The string "NULL" is a sentinel. The IIF calls in the update turn the literal 'NULL'
            // into a real SQL NULL.
            String orderedDate = "NULL";
            String receivedDate = "NULL";
            String returnedDate = "NULL";

            // REC counts toward both ordered and received. For example, ORD 3 and REC 2 give
            // orderedQty 5 and receivedQty 2. Single quotes are stripped from the dates because
            // the dates are placed inside quoted SQL literals.
            foreach (Dictionary<String, string> row in packageDates)
            {
                if (row["TransType"] == "ORD")
                {
                    orderedQty += int.Parse(row["cntItems"]);
                    orderedDate = clean(row["myDate"]);
                }
                else if (row["TransType"] == "REC")
                {
                    orderedQty += int.Parse(row["cntItems"]);
                    receivedQty += int.Parse(row["cntItems"]);
                    receivedDate = clean(row["myDate"]);
                }
                else if (row["TransType"] == "RTN")
                {
                    returnedQty += int.Parse(row["cntItems"]);
                    returnedDate = clean(row["myDate"]);
                }
            }

            // Counts qtet lines of this quote whose status is 'R'. writePurchaseOrderDataLine sets
            // that status on fully received lines.
            partLogSQLLookForPackageDate = @"Select 
                                count(*) as cnt 
                            from qtet 
                            where Est_no = {0} and Part_ord_status = 'R';";

            List<Dictionary<String, string>> returnsRow = DB.select(this.AQQTETDatabase, partLogSQLLookForPackageDate, sqlNumber(header.quoteNr));
            int itemReturnQty = 0;
            if (returnsRow.Count == 1)
            {
                itemReturnQty = int.Parse(returnsRow[0]["cnt"]);
            }

            // Placeholder mapping: Part_ord_no receives orderedQty ({5}), Part_to_come receives
            // the 'R' line count ({2}), Part_return_no receives returnedQty ({6}), and Part_sup
            // receives the supplier name passed to maxLengthString with 30.
            String ovdSQLUpdate = @"UPDATE ovd SET 
                        Part_ord_date = IIF('{0}' = 'NULL', NULL, '{0}'),
                        Part_ord_no = '{5}',
                        Part_sup = '{1}',
                        Part_to_come = {2}, 
                        Part_to_come_date = IIF('{3}' = 'NULL', NULL, '{3}'),
                        Part_return_no = {6},
                        Part_return_date = IIF('{7}' = 'NULL', NULL, '{7}')
                    where Est_no = {4}";

            DB.update(this.AQQTEDatabase, ovdSQLUpdate, poDate, maxLengthString(supplierName, 30), itemReturnQty.ToString(), receivedDate, sqlNumber(header.quoteNr), orderedQty.ToString(), returnedQty.ToString(), returnedDate);
        }

        /// <summary>
        /// Turns one purchase order into JobPart invoices, PartLog rows and the ovd summary, in
        /// that order. Supplier details come from the partDescn JSON of the first line only. For a
        /// credit the transaction type is RTN. Otherwise supplied lines are grouped by supplier
        /// invoice number, and lines count as received only when fully supplied.
        /// </summary>
        private void writePurchaseOrderHeader(PurchaseOrderHeader_V2 header, List<PurchaseOrderData_V2> dataLines)
        {
            String orderNumber = getVersion(header).ToString();
            int purchaseOrderLineCount = 0;
            int purchaseOrderReceivedLineCount = 0;
            int purchaseOrderReceivedCreditLineCount = 0;

            int itemCount = 0;
            double totalCost = 0;
            double totalCostReceived = 0;
            List<String> supplierInvoiceNumberList = new List<String>();

            Dictionary<String, Dictionary<String, String>> invoicesForPOs = new Dictionary<string, Dictionary<string, string>>();
            String accountCode = "";
            String supplierName = "";

            if (dataLines.Count > 0)
            {
                // partDescn must be JSON holding accountCode and supplierName. A missing key makes
                // the dictionary indexer throw.
                Dictionary<String, String> row = JSON.decode<Dictionary<String, String>>(dataLines[0].partDescn);
                accountCode = maxLengthString(row["accountCode"],8)??""; 
                supplierName = maxLengthString(row["supplierName"],40)??"";
            }

            String transactionType;
            if (header.isCredit == "1")
            {
                transactionType = "RTN";
                // For a credit, totalCost is unit cost times quantity ordered, and each distinct
                // credit number is listed once.
                foreach (PurchaseOrderData_V2 dataLine in dataLines)
                {
                    itemCount++;
                    purchaseOrderLineCount += int.Parse(dataLine.qtyOrdered);
                    totalCost += double.Parse(dataLine.partCost) * int.Parse(dataLine.qtyOrdered);
                    if (!supplierInvoiceNumberList.Contains(dataLine.supplierCreditNr))
                        supplierInvoiceNumberList.Add(dataLine.supplierCreditNr);
                }
            }
            else
            {   
                Debug.writeLine("Processing for invoices");
                foreach (PurchaseOrderData_V2 dataLine in dataLines)
                {
                    
                    // A failure inside the invoice grouping is logged and that line is skipped.
                    // The counting below still runs, and its own parses can throw out of this
                    // method.
                    try
                    {
                        if (int.Parse(dataLine.qtySupplied) > 0)
                        {

                            String supplierInvoiceNumber = dataLine.supplierInvNr;
                            double qtySupplied = int.Parse(dataLine.qtySupplied);

                            // Invoice sums use the supplied quantity. Two lines on INV1, the first
                            // with cost 10, retail 15 and 2 supplied and the second with cost 5,
                            // retail 8 and 1 supplied, give buyPrice 25, listPrice 38 and
                            // invoiceTotal 27.5.
                            double lineListPriceSupplierInvoice = double.Parse(dataLine.partRetail) * qtySupplied;
                            double lineTotalSupplierInvoice = double.Parse(dataLine.partCost) * qtySupplied;
                            if (invoicesForPOs.ContainsKey(supplierInvoiceNumber))
                            {
                                Debug.writeLine("Adding line to invoice: " + supplierInvoiceNumber);
                                // Running sums are kept as strings and re-parsed with
                                // double.Parse, so they go through current-culture formatting and
                                // back on each added line.
                                double previousListPrice = double.Parse(invoicesForPOs[supplierInvoiceNumber]["listPrice"]);
                                double newListPrice = previousListPrice + lineListPriceSupplierInvoice;
                                invoicesForPOs[supplierInvoiceNumber]["listPrice"] = newListPrice.ToString();

                                double previousBuyPrice = double.Parse(invoicesForPOs[supplierInvoiceNumber]["buyPrice"]);
                                double newBuyPrice = previousBuyPrice + lineTotalSupplierInvoice;
                                invoicesForPOs[supplierInvoiceNumber]["buyPrice"] = newBuyPrice.ToString();

                                // The invoice total is recomputed from the whole accumulated buy
                                // price each time, not added per line.
                                double invoiceTotal = newBuyPrice * 1.1;
                                invoicesForPOs[supplierInvoiceNumber]["invoiceTotal"] = invoiceTotal.ToString();
                            }
                            else
                            {
                                Debug.writeLine("Creating invoice: " + supplierInvoiceNumber);
                                Dictionary<string, string> purchaseOrder = new Dictionary<string, string>();
                                purchaseOrder["listPrice"] = lineListPriceSupplierInvoice.ToString();
                                purchaseOrder["buyPrice"] = lineTotalSupplierInvoice.ToString();
                                purchaseOrder["invoiceTotal"] = (lineTotalSupplierInvoice * 1.1).ToString();
                                purchaseOrder["companyName"] = supplierName;
                                purchaseOrder["quoteNumber"] = header.quoteNr;
                                purchaseOrder["poNumber"] = dataLine.poNumber;
                                purchaseOrder["reciptDate"] = dataLine.dateReceived;

                                invoicesForPOs.Add(supplierInvoiceNumber, purchaseOrder);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.writeLine("Unknown error: ", ErrorLevel.FatalError, e);
                    }
                    itemCount++;
                    purchaseOrderLineCount += int.Parse(dataLine.qtyOrdered);
                    purchaseOrderReceivedLineCount += int.Parse(dataLine.qtySupplied);
                    double lineCost = double.Parse(dataLine.partCost) * int.Parse(dataLine.qtyOrdered);
                    // A line is received only when fully supplied. Ordered 3 and supplied 3 adds
                    // its full ordered cost to totalCostReceived, while supplied 2 leaves that
                    // cost among the outstanding orders.
                    if (int.Parse(dataLine.qtyOrdered) <= int.Parse(dataLine.qtySupplied))
                    {
                        purchaseOrderReceivedCreditLineCount++;
                        totalCostReceived += lineCost;
                    }
                    totalCost += lineCost;
                    if (!supplierInvoiceNumberList.Contains(dataLine.supplierInvNr))
                        supplierInvoiceNumberList.Add(dataLine.supplierInvNr);
                }

                transactionType = "ORD";
            }

            // Each invoice is updated when JobPart already has a row matching its number, or its
            // number joined to the PO number, and is inserted otherwise.
            foreach (String supplierInvoiceNumber in invoicesForPOs.Keys)
            {
                if (invoiceExists(invoicesForPOs[supplierInvoiceNumber]["quoteNumber"], supplierInvoiceNumber, invoicesForPOs[supplierInvoiceNumber]["poNumber"]))
                    updateInvoice(invoicesForPOs[supplierInvoiceNumber]["quoteNumber"], supplierInvoiceNumber, invoicesForPOs[supplierInvoiceNumber]["listPrice"], invoicesForPOs[supplierInvoiceNumber]["buyPrice"], invoicesForPOs[supplierInvoiceNumber]["invoiceTotal"], invoicesForPOs[supplierInvoiceNumber]["reciptDate"]);
                else
                    insertInvoice(invoicesForPOs[supplierInvoiceNumber]["quoteNumber"], invoicesForPOs[supplierInvoiceNumber]["companyName"], invoicesForPOs[supplierInvoiceNumber]["listPrice"], invoicesForPOs[supplierInvoiceNumber]["buyPrice"], supplierInvoiceNumber, invoicesForPOs[supplierInvoiceNumber]["invoiceTotal"], invoicesForPOs[supplierInvoiceNumber]["reciptDate"]);
            }

            // DateTime.Parse uses the current culture, and the date is rewritten as yyyy-MM-dd for
            // PartLog and ovd.
            String poDate = DateTime.Parse(header.poDate).ToString("yyyy-MM-dd");
            // itemCount and the count of fully received lines are passed here, so PartLog OrdQty
            // holds numbers of lines, not summed quantities.
            processPartLog(header, orderNumber, poDate, supplierName, accountCode, transactionType, supplierInvoiceNumberList, itemCount, purchaseOrderReceivedCreditLineCount, totalCost, totalCostReceived);

            updateOVD(header, poDate, supplierName);
        }

        /// <summary>
        /// For RTN, one PartLog row is upserted. Otherwise the ORD row holds the lines not yet
        /// fully received and their cost, and the REC row holds the received ones. For example, 4
        /// lines with total cost 100, 1 of them received at cost 30, give ORD 3 lines at 70 and REC
        /// 1 line at 30.
        /// </summary>
        private void processPartLog(PurchaseOrderHeader_V2 header, String orderNumber, String poDate, String supplierName, String accountCode, String transactionType, List<String> supplierInvoiceNumberList, int purchaseOrderLineCount, int purchaseOrderReceivedLineCount, double totalCost, double totalCostReceived)
        {
            // Distinct invoice numbers are joined with commas and passed to maxLengthString with a
            // limit of 12.
            String supplierInvoiceNumberListString = maxLengthString(String.Join(",", supplierInvoiceNumberList.ToArray()), 12);
            if (transactionType == "RTN")
            {
                if (partLogExists(header, orderNumber, transactionType))
                    updatePartLog(header, orderNumber, accountCode, supplierName, poDate, transactionType, purchaseOrderLineCount.ToString(), totalCost.ToString(), supplierInvoiceNumberListString);
                else
                    createPartLog(header, orderNumber, accountCode, supplierName, poDate, transactionType, purchaseOrderLineCount.ToString(), totalCost.ToString(), supplierInvoiceNumberListString);
            }
            else
            {
                int orderedLines = purchaseOrderLineCount - purchaseOrderReceivedLineCount;
                int receivedLines = purchaseOrderReceivedLineCount;

                double orderedPrice = totalCost - totalCostReceived;
                // Math.Round without a mode uses banker's rounding, unlike roundCurrency, which
                // rounds midpoints away from zero.
                String orderedPriceString = Math.Round(orderedPrice, 2).ToString();
                String receivedPriceString = Math.Round(totalCostReceived, 2).ToString();

                if (partLogExists(header, orderNumber, "ORD"))
                    updatePartLog(header, orderNumber, accountCode, supplierName, poDate, "ORD", orderedLines.ToString(), orderedPriceString, supplierInvoiceNumberListString);
                else
                    createPartLog(header, orderNumber, accountCode, supplierName, poDate, "ORD", orderedLines.ToString(), orderedPriceString, supplierInvoiceNumberListString);

                // An existing REC row is always updated, even to zero lines. A new REC row is
                // created only when something was received.
                if (partLogExists(header, orderNumber, "REC"))
                    updatePartLog(header, orderNumber,  accountCode, supplierName, poDate, "REC", receivedLines.ToString(), receivedPriceString, supplierInvoiceNumberListString);
                else if (receivedLines > 0)
                {
                    createPartLog(header, orderNumber, accountCode, supplierName, poDate, "REC", receivedLines.ToString(), receivedPriceString, supplierInvoiceNumberListString);
                }
            }
        }

        /// <summary>
        /// Matches a JobPart row on either the raw supplier invoice number or "number/poNumber" cut
        /// to 12 characters. "INV12345" with PO "PO99" gives "INV12345/PO9".
        /// </summary>
        private bool invoiceExists(String quoteNumber, String supplierInvoiceNumber, String poNumber)
        {
            Debug.writeLine("Supplier Invoice Number: '" + supplierInvoiceNumber + "', poNumber: '" + poNumber + "'", ErrorLevel.Notice);

            String modSupplierInvoiceNumber = supplierInvoiceNumber + "/" + poNumber;
            if (modSupplierInvoiceNumber.Length > 12)
                modSupplierInvoiceNumber = modSupplierInvoiceNumber.Substring(0, 12);

            String sql = @"SELECT Est_no FROM JobPart 
                                where Est_no = {0} and (invc_no = '{1}' or invc_no = '{2}');";

            List<Dictionary<String, String>> results = DB.select(InvoiceDatabase, sql, sqlNumber(quoteNumber), supplierInvoiceNumber, modSupplierInvoiceNumber);

            return results.Count > 0;
        }
        /// <summary>
        /// Needs exactly one ovd row to get the job number. With no row or several rows it returns
        /// without inserting anything. An empty Job_no is written as 0, iType is fixed at 7, and
        /// Sell holds the list price.
        /// </summary>
        private void insertInvoice(String quoteNumber, String companyName, String listPrice, String buyPrice, String supplierInvoiceNumber, String invoiceTotal, String invoiceDate)
        {
            String sql = @"SELECT Job_no FROM ovd where Est_no = {0};";

            List<Dictionary<String, String>> results = DB.select(AQQTEDatabase, sql, sqlNumber(quoteNumber));

            if (results.Count != 1)
            {
                return;
            }

            String jobNumber = results[0]["Job_no"];
            if (jobNumber == "")
                jobNumber = "0";

            sql = @"INSERT INTO JobPart 
(Est_no, Job_no, iType, CompanyName, 
Buy, Sell, Invc_no, Invd_d, 
InvTot)
VALUES
({0},{1},7,'{2}',
{3},{4},'{5}','{6}',
{7});";

            // Invoice numbers longer than 12 characters are cut to their first 12 before storing.
            if (supplierInvoiceNumber.Length > 12)
                supplierInvoiceNumber = supplierInvoiceNumber.Substring(0, 12);

            DB.insert(InvoiceDatabase, sql, sqlNumber(quoteNumber), jobNumber, companyName, buyPrice, listPrice, supplierInvoiceNumber, invoiceDate, invoiceTotal);
        }

        /// <summary>
        /// Cuts the number to 12 characters, as insertInvoice does, so that both match the same
        /// JobPart row. Buy, Sell, InvTot and the receipt date are overwritten, not added to.
        /// </summary>
        private void updateInvoice(String quoteNumber, String supplierInvoiceNumber, String listPrice, String buyPrice, String invoiceTotal, String invoiceDate)
        {
            if (supplierInvoiceNumber.Length > 12)
                supplierInvoiceNumber = supplierInvoiceNumber.Substring(0, 12);

            String sql = @"update JobPart set Buy = {0}, 
                                                Sell = {1}, 
                                                InvTot = {2}, 
                                                Invd_d = '{5}' 
                                    where Est_no = {3} and Invc_no = '{4}';";
            DB.update(InvoiceDatabase, sql, buyPrice, listPrice, invoiceTotal, sqlNumber(quoteNumber), supplierInvoiceNumber, invoiceDate);
        }

        /// <summary>
        /// Purchase order callers pass a null draftId and price update callers pass a null poId, so
        /// moving between the two always changes the key and flushes the batch. The flush runs
        /// before the fields are reassigned so the payload carries the previous key.
        /// </summary>
        protected void addQuotePackageStatusFlag(String poId, String draftId, String draftItemId, String status, String oldStatus)
        {
            if (this.poId != poId || this.draftId != draftId)
            {
                sendQuotePackageStatusValues();
                this.poId = poId;
                this.draftId = draftId;
            }

            bool found = false;
            // A repeated draft item shifts its flags. After a first call with status R and old
            // status O, a second call with status C leaves old R and new C.
            for (int i = 0; i < statusUpdates.Count; i++)
            {
                if (statusUpdates[i]["draftItemId"] == draftItemId)
                {
                    statusUpdates[i]["oldStatusFlag"] = statusUpdates[i]["newStatusFlag"];
                    statusUpdates[i]["newStatusFlag"] = status;                  
                    return;
                }
            }

            if (!found)
            {
                Dictionary<String, String> data = new Dictionary<string, string>();
                data.Add("draftItemId", draftItemId);
                data.Add("newStatusFlag", status);
                data.Add("oldStatusFlag", oldStatus);
                statusUpdates.Add(data);
            }
        }

        /// <summary>
        /// Sends only the rows whose flag changed. When nothing changed it returns early, and poId
        /// and draftId keep their values, so the next call with the same key adds to the same
        /// batch.
        /// </summary>
        protected void sendQuotePackageStatusValues()
        {
            if (statusUpdates.Count == 0)
                return;
            List<Dictionary<String, String>> validStatus = new List<Dictionary<string, string>>();
            int i = 1;
            foreach (var row in statusUpdates)
            {
                if (row["newStatusFlag"] == row["oldStatusFlag"])
                {
                    continue;
                }

                // The counter i numbers only the rows that are sent, so skipped rows leave no gaps
                // in the log.
                Debug.writeLine("Row: " + i.ToString(),ErrorLevel.Information);
                Debug.writeLine("DraftItemId: " + row["draftItemId"], ErrorLevel.Information);
                Debug.writeLine("newStatusFlag: " + row["newStatusFlag"], ErrorLevel.Information);
                Debug.writeLine("oldStatusFlag: " + row["oldStatusFlag"], ErrorLevel.Information);          
                i++;
                validStatus.Add(row);
            }
            if (validStatus.Count == 0)
                return;

            Debug.writeLine("Sending Status Values ('"+poId+"', '"+draftId+"'): ", ErrorLevel.Information);

            var dict = new Dictionary<String, Object>();
            dict.Add("hash", hash);
            dict.Add("action", "setQuotePackageStatusFlag");
            dict.Add("poID", poId);
            dict.Add("draftID", draftId);
            dict.Add("statusAry", validStatus);
            PCSoap.getWaitingPurchaseOrderList("JSON:" + JSON.encode(dict));
            // Sent rows stay for getStoredLineStatus, marked unchanged so the next order does not resend them.
            foreach (var row in validStatus)
                row["oldStatusFlag"] = row["newStatusFlag"];
            // Clearing the key means the next addQuotePackageStatusFlag call with any non-null id
            // flushes again, and that flush finds nothing changed.
            poId = null;
            draftId = null;
        }


        public String getLineStatus(PurchaseOrderData_V2 dataLine)
        {
            return getLineStatus(dataLine.quoteNr, dataLine.LineNo);
        }

        public String getLineStatus(AQPriceUpdate priceUpdate)
        {
            return getLineStatus(priceUpdate.quoteNumber, priceUpdate.lineNumber);
        }

        /// <summary>
        /// Returns the qtet Part_ord_status of one line. Both numbers pass through sqlNumber, and
        /// the result is null when the row count is not exactly one.
        /// </summary>
        public String getLineStatus(String quoteNumber, String lineNumber)
        {
            String sql = @"SELECT 
                                Part_ord_status 
                            FROM qtet 
                            WHERE Est_no = {0} and LnSeq = {1}";

            List<Dictionary<String, String>> results = DB.select(AQQTETDatabase, sql, sqlNumber(quoteNumber), sqlNumber(lineNumber));
            String retVal = null;
            if (results.Count == 1)
                retVal = results[0]["Part_ord_status"];
            Debug.writeLine("Found line status '" + retVal + "'", ErrorLevel.Audit);
            return retVal;
        }
        /// <summary>
        /// Returns the stored dictionary itself, not a copy. For an unknown draft item it returns a
        /// placeholder, not added to statusUpdates, whose flags only equal a local status that is
        /// that same literal text.
        /// </summary>
        protected Dictionary<string,string> getStoredLineStatus(String draftItemId)
        {
            foreach(var status in statusUpdates)
            {                
                if (status["draftItemId"] == draftItemId)
                    return status;
            }

            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("draftItemId", draftItemId);
            data.Add("newStatusFlag", "WILL NEVER MATCH");
            data.Add("oldStatusFlag", "WILL NEVER MATCH");
            return data;
        }

        protected bool hasOldLineStatus(AQPriceUpdate priceUpdate)
        {
            return hasOldLineStatus(priceUpdate.lastQuotePackageStatusFlag, priceUpdate.draftItemId, priceUpdate.quoteNumber, priceUpdate.lineNumber);
        }

        /// <summary>
        /// partDescn keys are spelled draftItemID here, while AQPriceUpdate exposes draftItemId.
        /// </summary>
        protected bool hasOldLineStatus(PurchaseOrderData_V2 dataLine)
        {        
            var row = JSON.decode<Dictionary<string, string>>(dataLine.partDescn);
            return hasOldLineStatus(row["lastQuotePackageStatusFlag"], row["draftItemID"], dataLine.quoteNr, dataLine.LineNo);
        }

        /// <summary>
        /// True when the remote side has no status, or the local qtet status equals the remote one,
        /// or it equals the old or new flag this run last recorded. Callers treat false as
        /// USER_MODIFIED and skip their write. For example, remote O and local R with no stored row
        /// gives false.
        /// </summary>
        protected bool hasOldLineStatus(String remoteStatus, String draftItemId, String quoteNumber, String lineNumber)
        {
            var storedStatus = getStoredLineStatus(draftItemId);
            var localStatus = getLineStatus(quoteNumber, lineNumber);
            Debug.writeLine("Has Old Line Status '" + draftItemId + "' == '" + remoteStatus + "' '" + localStatus + "' '"+storedStatus["oldStatusFlag"]+"' '"+storedStatus["newStatusFlag"]+"'", ErrorLevel.Audit);
            return remoteStatus == null || localStatus == remoteStatus || localStatus == storedStatus["oldStatusFlag"] || localStatus == storedStatus["newStatusFlag"];
        }

         /// <summary>
         /// Writes one order line into qtet when hasOldLineStatus allows it, and records the
         /// resulting status flag either way. extraData must hold accountCode, draftItemID and
         /// lastQuotePackageStatusFlag.
         /// </summary>
         private void writePurchaseOrderDataLine(PurchaseOrderHeader_V2 header, PurchaseOrderData_V2 dataLine, List<PurchaseOrderData_V2> dataLines)
        {
           
            String poDate = header.poDate;
            
            int multipleInvoiceCount = 0;
          
            var extraData = JSON.decode<Dictionary<string, string>>(dataLine.partDescn);
            if (extraData["accountCode"] == null)
                extraData["accountCode"] = "";

            try
            {
                foreach (var row in dataLines)
                {
                    if (int.Parse(row.qtySupplied) > 0)
                        multipleInvoiceCount++;
                }
            }
            catch (Exception e)
            {
            }
            // Credit lines get C. Other lines get R when received with supplied at least equal to
            // ordered, P when supplied is "-1", and O otherwise. Ordered 2 with 2 supplied and a
            // date set gives R, and 1 supplied gives O.
            String itemStatus = "";
            if (header.isCredit == "1")
            {
                itemStatus = "C";
            }
            else
            {
                if (dataLine.dateReceived != "" && int.Parse(dataLine.qtySupplied) >= int.Parse(dataLine.qtyOrdered))
                    itemStatus = "R";
                else if (dataLine.qtySupplied == "-1")
                    itemStatus = "P";
                else
                    itemStatus = "O";
            }         
            if (hasOldLineStatus(dataLine))
            {
                DateTime poDateTime = DateTime.Parse(poDate);
                // Remarks holds the invoice number padded to 12 characters followed by the PO date
                // as ddMMyyyy, which is 20 characters for short numbers, passed to maxLengthString
                // with 29.
                String ordNote = maxLengthString(dataLine.supplierInvNr.PadRight(12) + poDateTime.ToString("ddMMyyyy"), 29);

                // The IIF keeps a status of C once set, so a later order sync does not replace a
                // credited line's status. Part_trade takes the cost, Part_rec_qty the supplied
                // quantity, and Part_ord_cred the account code.
                String sql = @"UPDATE qtet SET 
Remarks = '{6}',
Part_ord_status = IIF(Part_ord_status = 'C',Part_ord_status,'{3}'),
Part_ord_date = '{2}', 
Part_trade = {4}, 
Part_rec_qty = {5},
Part_ord_cred = '{7}'
WHERE Est_no = {0} and LnSeq = {1}";

                DB.update(AQQTETDatabase, sql, sqlNumber(dataLine.quoteNr), sqlNumber(dataLine.LineNo), poDate, itemStatus, sqlNumber(dataLine.partCost), sqlNumber(dataLine.qtySupplied), ordNote, extraData["accountCode"]);
                // Status is read back after the update so the flag reports what the IIF actually
                // kept.
                this.addQuotePackageStatusFlag(dataLine.poID, null, extraData["draftItemID"], getLineStatus(dataLine), extraData["lastQuotePackageStatusFlag"]);
            }
            else
            {
                this.addQuotePackageStatusFlag(dataLine.poID, null, extraData["draftItemID"], "USER_MODIFIED", extraData["lastQuotePackageStatusFlag"]);
            }            
        }

        /// <summary>
        /// When any Part_cc = 'Y' line of the quote has Part_cc_ln 0, every such line is shifted up
        /// by one, so 0, 1, 2 become 1, 2, 3.
        /// </summary>
        private void updateZeroValuePartCCLnValues(String quoteNumber)
        {
            String sql = @"SELECT
Est_no, 
Part_cc_ln, 
Part_cc
    FROM qtet
    WHERE Est_no = {0} AND Part_cc_ln = 0 AND Part_cc = 'Y'";

            List<Dictionary<String, String>> results = DB.select(AQQTETDatabase, sql, sqlNumber(quoteNumber));
            if (results.Count == 0)
                return;

            sql = @"update qtet 
                        set Part_cc_ln = Part_cc_ln + 1 
                        where Est_no = {0} AND Part_cc = 'Y'";

            DB.update(AQQTETDatabase, sql, sqlNumber(quoteNumber));
        }

        /// <summary>
        /// Each waiting list id is fetched in turn. Lines are grouped by poID in a dictionary that
        /// lasts across lists, so a header can also use lines gathered from earlier lists.
        /// </summary>
        public override void syncPurchaseOrders()
        {
            try
            {
                Dictionary<String, List<PurchaseOrderData_V2>> purchaseOrderLines = new Dictionary<string, List<PurchaseOrderData_V2>>();
                var purchaseOrders = PCSoap.getWaitingPurchaseOrderList(hash).ToList();
                foreach (String purchaseOrderListId in purchaseOrders)
                {
                    OrderData_V2 listCollection = PCSoap.getPurchaseOrders(hash, purchaseOrderListId);

                    foreach (PurchaseOrderData_V2 dataLine in listCollection.PODataLines_V2)
                    {
                        if (purchaseOrderLines.ContainsKey(dataLine.poID))
                            purchaseOrderLines[dataLine.poID].Add(dataLine);
                        else
                        {
                            List<PurchaseOrderData_V2> pos = new List<PurchaseOrderData_V2>();
                            pos.Add(dataLine);
                            purchaseOrderLines.Add(dataLine.poID, pos);
                        }
                    }

                    // For each header, line numbers are shifted, then lines are written so that
                    // qtet statuses exist before the header step counts 'R' lines, and finally the
                    // quote is reported synced.
                    foreach (var header in listCollection.POHeaderLines_V2)
                    {
                        updateZeroValuePartCCLnValues(header.quoteNr);

                        // A header whose poID has no lines makes this lookup throw. The outer
                        // catch then ends the whole sync, including any lists not yet processed.
                        foreach (PurchaseOrderData_V2 dataLine in purchaseOrderLines[header.poID])
                        {
                            writePurchaseOrderDataLine(header, dataLine, purchaseOrderLines[header.poID]);
                        }

                        writePurchaseOrderHeader(header, purchaseOrderLines[header.poID]);
                        PCSoap.purchaseOrderSynced(hash, header.quoteNr);
                    }
                
                    // Status flags are flushed after each list, and any exception is only logged.
                    sendQuotePackageStatusValues();
                }
            }
            catch (Exception e)
            {
                Debug.writeLine("Fatal Error: ", ErrorLevel.FatalError, e);
            }

        }

        /// <summary>
        /// Rounds midpoints away from zero, so 2.125 gives 2.13, where banker's rounding gives
        /// 2.12. The string follows the current culture.
        /// </summary>
        protected String roundCurrency(double number)
        {
           return Math.Round(number, 2, MidpointRounding.AwayFromZero).ToString();
        }

        /// <summary>
        /// Rebuilds quote totals after price changes. Parts sums come from Part_CC = 'Y' lines and
        /// are added to the other QteTotal subtotals. It returns without writing when either query
        /// does not return exactly one row.
        /// </summary>
        protected void updatePriceRollupsInAQ(String quoteNumber)
        {
            String sql = @"select 
sum(Part_list) as eTotal,         
sum(Adj_part_amt) as aTotal
from qtet where Part_CC = 'Y' and Est_no = {0}; ";

            var results = DB.select(AQQTETDatabase, sql, sqlNumber(quoteNumber));
            if (results.Count != 1)
                return;

            String eTotal = results[0]["eTotal"];
            String aTotal = results[0]["aTotal"];

            sql = @"select
(EAmt_Lbr + EAmt_FG + EAmt_Sub + EAmt_PM + EAmt_BM) as eSubTotal, 
(AAmt_Lbr + AAmt_FG + AAmt_Sub + AAmt_PM + AAmt_BM) as aSubTotal
FROM QteTotal 
WHERE EstNo = {0}";
            var subTotals = DB.select(AQESTTOTDatabase, sql, sqlNumber(quoteNumber));
            if (subTotals.Count != 1)
                return;

            String eSubTotal = subTotals[0]["eSubTotal"];
            String aSubTotal = subTotals[0]["aSubTotal"];

            sql = @"update QteTotal set   EAmt_Parts = {0},
            EAmt_Tax1 = {1},
            EAmt_Tax2 = {2},
            EAmt_Total = {3},

            AAmt_Parts = {4},
            AAmt_Tax1 = {5},
            AAmt_Tax2 = {6},
            AAmt_Total = {7}
WHERE EstNo = {8}";

            // With eTotal 100 and eSubTotal 200: Parts is 100, Tax1 is 300, Tax2 is 30 and Total
            // is 330. The same scheme applies to the actual amounts.
            double estimatedTotal = double.Parse(eTotal) + double.Parse(eSubTotal);
            double actualTotal = double.Parse(aTotal) + double.Parse(aSubTotal);

            DB.update(AQESTTOTDatabase, sql,
                roundCurrency(double.Parse(eTotal)), roundCurrency(estimatedTotal), roundCurrency(estimatedTotal * 0.1), roundCurrency(estimatedTotal * 0.1 + estimatedTotal),
                roundCurrency(double.Parse(aTotal)), roundCurrency(actualTotal), roundCurrency(actualTotal * 0.1), roundCurrency(actualTotal * 0.1 + actualTotal),
                sqlNumber(quoteNumber));

            sql = @"update ovd set 
Est_amt = {0}, 
Est_total = {0} 
where Est_no = {1}";

            // Est_amt and Est_total both receive the estimated total plus a tenth, matching
            // EAmt_Total.
            DB.update(AQQTEDatabase, sql, roundCurrency(estimatedTotal * 0.1 + estimatedTotal), sqlNumber(quoteNumber));
        }

        /// <summary>
        /// Applies a remote price change to an existing qtet line only when hasOldLineStatus allows
        /// it. Otherwise it just records USER_MODIFIED.
        /// </summary>
        protected void writeRemotePriceUpdates(AQPriceUpdate priceUpdate)
        {         
            if (hasOldLineStatus(priceUpdate))
            {

                String tradeOrCost;
                String partTotal;
                String adPartAmt;
                String listPrice;
                // The test is on the string, so only exactly "0" takes the L branch. With L, the
                // total is list price times quantity. With T, the total is cost times quantity and
                // the unit list price is raised by the markup: list 50 and markup 20 give 60.
                if (priceUpdate.insurerMarkUp == "0")
                {
                    tradeOrCost = "L";
                    partTotal = (double.Parse(priceUpdate.insurerListPrice) * int.Parse(priceUpdate.quantityRequested)).ToString();
                    adPartAmt = partTotal;
                    listPrice = priceUpdate.insurerListPrice;
                }
                else
                {
                    tradeOrCost = "T";
                    partTotal = (double.Parse(priceUpdate.costPrice) * int.Parse(priceUpdate.quantityRequested)).ToString();
                    adPartAmt = partTotal;
                    listPrice =
                        (double.Parse(priceUpdate.insurerListPrice) * (1 + double.Parse(priceUpdate.insurerMarkUp) / 100))
                            .ToString();
                }

                // An empty or null status becomes P and any other status is kept. Part_tax_PC is
                // left unchanged for L and set to the markup for T.
                String sql = @"UPDATE qtet SET 
    Part_no = '{0}', 
    Part_Qty = {1}, 
    Part_list = {2}, 
    Adj_part_amt = {3}, 
    part_unit_list = {4},
    Desp = '{7}',
    Part_trade = {8},
    Part_Remarks = '{9}', 
    Part_ord_status = IIF(Part_ord_status IS NULL OR Part_ord_status='','P', Part_ord_status),
    Part_tax_PC = IIF('{11}'='L',Part_tax_PC,{10}),
    Tax_code = '{11}'
where Est_no = {5} and LnSeq = {6}";


                DB.update(AQQTETDatabase, sql, maxLengthString(priceUpdate.insurerPartNumber, 20), sqlNumber(priceUpdate.quantityRequested), partTotal, adPartAmt, sqlNumber(listPrice), sqlNumber(priceUpdate.quoteNumber), sqlNumber(priceUpdate.lineNumber), maxLengthString(priceUpdate.partDescription, 50), sqlNumber(priceUpdate.costPrice), priceUpdate.partRemarks, sqlNumber(priceUpdate.insurerMarkUp), tradeOrCost);
                this.addQuotePackageStatusFlag(null, priceUpdate.draftId, priceUpdate.draftItemId, getLineStatus(priceUpdate), priceUpdate.lastQuotePackageStatusFlag);
            }
            else
            {
                this.addQuotePackageStatusFlag(null, priceUpdate.draftId, priceUpdate.draftItemId, "USER_MODIFIED", priceUpdate.lastQuotePackageStatusFlag);
            }
        }

        /// <summary>
        /// Appends a qtet line for a remote item that has no local line, then reports the new LnSeq
        /// back. Part_cc_ln takes the next value after the highest in use, and 1 when there are
        /// none.
        /// </summary>
        protected void writeRemotePriceUpdateNewLine(AQPriceUpdate priceUpdate)
        {            
            String sql = @"SELECT MAX(Part_cc_ln) + 1 as partCCLn from qtet where Part_CC = 'Y' and Est_no = {0}";
            String maxPartCCLEverUsed = DB.select(AQQTETDatabase, sql, sqlNumber(priceUpdate.quoteNumber))[0]["partCCLn"];
            if (maxPartCCLEverUsed.Trim() == "")
                maxPartCCLEverUsed = "1";

            String tradeOrCost;
            String partTotal;
            String adPartAmt;
            String listPrice;
            if (priceUpdate.insurerMarkUp == "0")
            {
                tradeOrCost = "L";
                partTotal = (double.Parse(priceUpdate.insurerListPrice) * int.Parse(priceUpdate.quantityRequested)).ToString();
                adPartAmt = partTotal;
                listPrice = priceUpdate.insurerListPrice;
            }
            else
            {
                tradeOrCost = "T";
                partTotal = (double.Parse(priceUpdate.costPrice) * int.Parse(priceUpdate.quantityRequested)).ToString();
                adPartAmt = partTotal;
                listPrice = (double.Parse(priceUpdate.insurerListPrice) * (1 + double.Parse(priceUpdate.insurerMarkUp) / 100)).ToString();
            }
            String partCost = priceUpdate.costPrice;
            String stockDeliverStatus = "P";
            String quantity = priceUpdate.quantityRequested;

            // A negative quantity marks a credit line with status C. Cost and list price are
            // negated through float, while the quantity is stored as a positive value. Quantity -2
            // at list 30 with markup 0 gives a part total of -60, a list price of -30 and a
            // quantity of 2.
            if (int.Parse(priceUpdate.quantityRequested) < 0)
            {
                stockDeliverStatus = "C";
                partCost = (float.Parse(partCost) * -1).ToString();
                listPrice = (float.Parse(listPrice) * -1).ToString();

                quantity = Math.Abs(int.Parse(quantity)).ToString();
            }                
            sql = @"INSERT INTO qtet 
(Part_CC,   Supp_no,  Tax_code,     Part_ord_Status,    Part_ass,
    Est_no,     Desp,       Part_no,
    Part_Qty,   Part_list,  Adj_part_amt, 
    part_unit_list,     Part_cc_ln,     Part_ord_cred, 
    Part_trade, Part_tax_PC) 
VALUES 
('Y',0,'{10}','{12}','Y',
    {0},'{1}','{2}',
    {3}, {4}, {5},
    {6}, {7}, '{8}',
    {9},{11})";

            DB.insert(AQQTETDatabase, sql, 
                sqlNumber(priceUpdate.quoteNumber), maxLengthString(priceUpdate.partDescription, 50), maxLengthString(priceUpdate.insurerPartNumber, 20),
                sqlNumber(quantity), partTotal, adPartAmt,
                sqlNumber(listPrice), maxPartCCLEverUsed, priceUpdate.accountCode,
                sqlNumber(partCost), tradeOrCost, sqlNumber(priceUpdate.insurerMarkUp), stockDeliverStatus);

            // The new LnSeq is found by the Part_cc_ln just used. The first matching row is taken
            // as the line to report.
            sql = "SELECT LnSeq from qtet where Part_cc_ln = {0} and Est_no = {1}";
            var results = DB.select(AQQTETDatabase, sql, maxPartCCLEverUsed, sqlNumber(priceUpdate.quoteNumber));
            PCSoap.updateNewItemLineNo(hash, priceUpdate.draftItemId, results[0]["LnSeq"]);

            this.addQuotePackageStatusFlag(null, priceUpdate.draftId, priceUpdate.draftItemId, getLineStatus(priceUpdate), priceUpdate.lastQuotePackageStatusFlag);
        }

        /// <summary>
        /// Dispatches each remote update by line number: -1 inserts a line and any other value
        /// updates one. Status flags are flushed once after all writes. Totals are then rebuilt
        /// once for each distinct quote, so they include every line changed in this batch.
        /// </summary>
        public override void mergePriceUpdates()
        {
            var priceUpdates = PCSoap.fetchAllPriceUpdates(hash).ToList();
            if (priceUpdates.Count == 0)
                return;

            List<String> quoteNumbers = new List<string>();
            foreach (var row in priceUpdates)
            {
                AQPriceUpdate priceUpdate = new AQPriceUpdate(row);
                if (int.Parse(row.LineNo) == -1)
                    writeRemotePriceUpdateNewLine(priceUpdate);
                else
                    writeRemotePriceUpdates(priceUpdate);

                if (!quoteNumbers.Contains(row.quoteNr))
                    quoteNumbers.Add(row.quoteNr);
            }

            sendQuotePackageStatusValues();

            foreach (var quoteNumber in quoteNumbers)
                updatePriceRollupsInAQ(quoteNumber);
        }

        /// <summary>
        /// Removes every single quote, so "O'Brien" becomes "OBrien".
        /// </summary>
        protected String clean(String value)
        {
            return value.Replace("'","");
        }

        /// <summary>
        /// Validates a value with current-culture float parsing and returns it unchanged, not
        /// reformatted. "12.5" passes, while null, "12a" and "1,000" (NumberStyles.Float allows no
        /// group separators) throw FormatException. "1e3" passes and is returned as "1e3".
        /// </summary>
        private String sqlNumber(String value)
        {
            double number;
            if (value == null || !double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out number))
                throw new FormatException("Value is not a number: '" + value + "'");
            return value;
        }

    }
}
