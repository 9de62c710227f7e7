/*
 * Reads quotes and their lines from a PPG Access database for sending to the service; nothing is
 * written back, because syncPurchaseOrders and mergePriceUpdates have empty bodies. The
 * constructor registers the database with DB under "ppg" followed by the hash, and every query
 * uses that key, so construction comes first. getQuotesToUpdate takes the flagged quotes from the
 * base class and rebuilds each one as a PPGQuote carrying its ImportStatus from the Quotes table.
 * The header and line queries copy the columns field by field into HeaderLines and DataLines.
 */
using System;
using System.Collections.Generic;
using PelnoVik.BrilavelService;
using PelnoVik.Database;
using PelnoVik.Processor.Quote;
using PelnoVik.Soap;
using PelnoVik.Tools;

namespace PelnoVik.Processor.QuotePackages
{
    /// <summary>
    /// Quote package processor for a PPG Access database. Its tables:
    /// Quotes (QuoteNumber, ImportStatus, ClaimNumber, CustomerName, EstimatorName, Registration,
    /// Make, Model, BodyStyle, Colour, Transmission, BuildMonth, BuildYear, VIN) and
    /// QuoteLines (QuoteNumber, LineNumber, Quantity, ItemType, Description, PartNumber, ListPrice).
    /// </summary>
    class PPGProcessor : BaseQuotePackageProcessor
    {
        protected string database = "";

        public PPGProcessor(string hash, string databasePath, string imagesPath, int maxImages)
            : base(hash)
        {
            // Unlike CQProcessor, a null images path is kept as null rather than turned into an
            // empty string.
            this.imagesPath = imagesPath;
            this.maxImages = maxImages;

            this.database = "ppg" + hash;
            DB.add(this.database, new MSAccessDatabase(databasePath));
        }

        /// <summary>
        /// Each flagged quote comes with its import status; a quote missing from the database gets
        /// an empty status.
        /// </summary>
        public override List<BaseQuote> getQuotesToUpdate()
        {
            List<BaseQuote> quotes = new List<BaseQuote>();
            // Runs one status query per flagged quote.
            foreach (BaseQuote quote in base.getQuotesToUpdate())
            {
                string sql = "SELECT ImportStatus FROM Quotes WHERE QuoteNumber = '{0}'";
                List<Dictionary<string, string>> rows = DB.select(database, sql, quote.getQuoteNumber());
                // Only a count of exactly one reads the status, so duplicate rows also yield an
                // empty status, the same as a missing quote.
                quotes.Add(new PPGQuote(quote.getQuoteNumber(), rows.Count == 1 ? rows[0]["ImportStatus"] : ""));
            }
            return quotes;
        }

        public override bool isQuoteNumberValid(BaseQuote quote)
        {
            string sql = "SELECT QuoteNumber FROM Quotes WHERE QuoteNumber = '{0}'";
            // Exactly one matching row makes the number valid.
            return DB.select(database, sql, quote.getQuoteNumber()).Count == 1;
        }

        public override HeaderLines getHeaderLine(BaseQuote quote)
        {
            string sql = @"SELECT ClaimNumber, CustomerName, EstimatorName, Registration, Make, Model, BodyStyle, Colour,
    Transmission, BuildMonth, BuildYear, VIN
FROM Quotes WHERE QuoteNumber = '{0}'";
            // With no matching row, indexing [0] throws ArgumentOutOfRangeException; the quote has
            // to pass isQuoteNumberValid first.
            Dictionary<string, string> row = DB.select(database, sql, quote.getQuoteNumber())[0];

            HeaderLines header = new HeaderLines();
            // The header is tagged "PPG|v" followed by the value from Config.getVersion.
            header.localAppVersion = "PPG|v" + Config.getVersion();
            header.QuoteNo = quote.getQuoteNumber();
            header.ClaimNo = row["ClaimNumber"];
            header.CustName = row["CustomerName"];
            header.EstimatorName = row["EstimatorName"];
            header.Rego = row["Registration"];
            header.VehMake = row["Make"];
            header.VehModel = row["Model"];
            header.VehBodyStyle = row["BodyStyle"];
            header.VehColour = row["Colour"];
            header.VehTransmission = row["Transmission"];
            header.VehMonth = row["BuildMonth"];
            header.VehYear = row["BuildYear"];
            header.VINNo = row["VIN"];
            return header;
        }

        public override DataLines[] getDataLines(BaseQuote quote, string filterPattern)
        {
            // Rows come back in LineNumber order, and that order carries into the returned array.
            string sql = @"SELECT LineNumber, Quantity, ItemType, Description, PartNumber, ListPrice
FROM QuoteLines WHERE QuoteNumber = '{0}' ORDER BY LineNumber";
            List<DataLines> lines = new List<DataLines>();
            foreach (Dictionary<string, string> row in DB.select(database, sql, quote.getQuoteNumber()))
            {
                DataLines line = new DataLines();
                line.QuoteNo = quote.getQuoteNumber();
                line.AddlQuoteNo = "0";
                line.LineNo = row["LineNumber"];
                line.LineQty = row["Quantity"];
                line.ItemType = row["ItemType"];
                line.Description = row["Description"];
                line.PartNR = row["PartNumber"];
                // TradePrice takes ListPrice.
                line.TradePrice = row["ListPrice"];
                lines.Add(line);
            }
            return lines.ToArray();
        }

        public override string getFileFilter(BaseQuote quote)
        {
            // Matches files named after the quote with any extension; quote 4711 gives "4711.*".
            return quote.getQuoteNumber() + ".*";
        }

        public override void syncPurchaseOrders()
        {
            //noop
        }

        public override void mergePriceUpdates()
        {
            //noop
        }
    }
}
