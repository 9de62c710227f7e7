/*
 * Reads quotes and their part lines from a CQ Access database and writes price updates from the
 * service back into it. The constructor registers the database with DB under "cq" followed by the
 * client hash, and every later query names that key, so construction must come before any other
 * call. Header and part rows are copied field by field into HeaderLines and DataLines.
 * mergePriceUpdates sends each fetched update either to an UPDATE of an existing part line or to
 * an INSERT of a new one. For a new line, it reports the number the database assigned back to the
 * service.
 */
using System;
using System.Collections.Generic;
using PelnoVik.BrilavelService;
using PelnoVik.Database;
using PelnoVik.Processor.Quote;
using PelnoVik.Processor.QuotePackages.CQ;
using PelnoVik.Soap;
using PelnoVik.Tools;

namespace PelnoVik.Processor.QuotePackages
{
    /// <summary>
    /// Quote package processor for a CQ Access database. Its tables:
    /// [Quotes] (QuoteNo, ClaimNo, Owner, Assessor, Rego, Make, Model, BodyStyle, Colour,
    /// Transmission, BuildMonth, BuildYear, VIN) and
    /// [Quote Parts] (LineNo as an autonumber, QuoteNo, Qty, PartType, Description, PartNo,
    /// ListPrice, CostPrice).
    /// </summary>
    class CQProcessor : BaseQuotePackageProcessor
    {
        public const int id = 17;

        protected string database = "";
        protected string filterPattern = "";
        protected string fileFilter = "";

        /// <summary>
        /// The reserve settings in their order: 1 a filter pattern, 2 the images folder, 3 the
        /// file filter; the file filter wins over the filter pattern for the images.
        /// </summary>
        public CQProcessor(string hash, string databasePath, string filterPattern, string imagesPath, string fileFilter, int maxImages)
            : base(hash)
        {
            // Null settings become empty strings, which getFileFilter treats as not set.
            this.filterPattern = filterPattern ?? "";
            this.imagesPath = imagesPath ?? "";
            this.fileFilter = fileFilter ?? "";
            this.maxImages = maxImages;

            this.database = "cq" + hash;
            DB.add(this.database, new MSAccessDatabase(databasePath));
        }

        public override bool isQuoteNumberValid(BaseQuote quote)
        {
            string sql = "SELECT QuoteNo FROM [Quotes] WHERE QuoteNo = '{0}'";
            // Exactly one matching row makes the number valid; no rows, or several rows, make it
            // invalid.
            return DB.select(database, sql, quote.getQuoteNumber()).Count == 1;
        }

        public override HeaderLines getHeaderLine(BaseQuote quote)
        {
            string sql = @"SELECT ClaimNo, Owner, Assessor, Rego, Make, Model, BodyStyle, Colour, Transmission,
    BuildMonth, BuildYear, VIN
FROM [Quotes] WHERE QuoteNo = '{0}'";
            // With no matching row, indexing [0] throws ArgumentOutOfRangeException, so the quote
            // has to be one that isQuoteNumberValid accepts.
            Dictionary<string, string> row = DB.select(database, sql, quote.getQuoteNumber())[0];

            HeaderLines header = new HeaderLines();
            // Prefixes the program version with the package tag, giving "CQ|v" followed by
            // whatever Config.getVersion returns.
            header.localAppVersion = "CQ|v" + Config.getVersion();
            header.QuoteNo = quote.getQuoteNumber();
            header.ClaimNo = row["ClaimNo"];
            header.CustName = row["Owner"];
            header.EstimatorName = row["Assessor"];
            header.Rego = row["Rego"];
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
            // Ordering by LineNo gives the lines in the quote's own line order; CostPrice is not
            // selected.
            string sql = @"SELECT [LineNo], Qty, PartType, Description, PartNo, ListPrice
FROM [Quote Parts] WHERE QuoteNo = '{0}' ORDER BY [LineNo]";
            List<DataLines> lines = new List<DataLines>();
            foreach (Dictionary<string, string> row in DB.select(database, sql, quote.getQuoteNumber()))
            {
                DataLines line = new DataLines();
                line.QuoteNo = quote.getQuoteNumber();
                line.AddlQuoteNo = "0";
                line.LineNo = row["LineNo"];
                line.LineQty = row["Qty"];
                line.ItemType = row["PartType"];
                line.Description = row["Description"];
                line.PartNR = row["PartNo"];
                // TradePrice takes the list price, not the cost price that price updates also
                // write.
                line.TradePrice = row["ListPrice"];
                lines.Add(line);
            }
            return lines.ToArray();
        }

        public override string getFileFilter(BaseQuote quote)
        {
            // With fileFilter "" and filterPattern "Q*.jpg" the result is "Q*.jpg"; with both
            // empty every file matches.
            if (fileFilter != "")
                return fileFilter;
            if (filterPattern != "")
                return filterPattern;
            return "*.*";
        }

        public override void syncPurchaseOrders()
        {
            //noop
        }

        public override void mergePriceUpdates()
        {
            // Updates are handled in the order fetched. A LineNo of -1 marks a part that is new on
            // the service side; any other value names the existing line to overwrite. A LineNo
            // that is not an integer makes int.Parse throw FormatException, which ends the loop
            // before the remaining updates are written.
            foreach (PriceUpdate data in PCSoap.fetchAllPriceUpdates(hash))
            {
                CQPriceUpdate priceUpdate = new CQPriceUpdate(data);
                if (int.Parse(data.LineNo) == -1)
                    writeRemotePriceUpdateNewLine(priceUpdate);
                else
                    writeRemotePriceUpdates(priceUpdate);
            }
        }

        protected void writeRemotePriceUpdates(CQPriceUpdate priceUpdate)
        {
            // The row is matched on both quote number and line number, so only this quote's line
            // with that number changes. Numbers go in unquoted through toSqlNumber, and text goes
            // in quoted.
            string sql = @"UPDATE [Quote Parts] SET Qty = {0}, PartType = '{1}', Description = '{2}', PartNo = '{3}',
    ListPrice = {4}, CostPrice = {5}
WHERE QuoteNo = '{6}' AND [LineNo] = {7}";
            // Description and part number pass through maxLengthString with limits of 50 and 20.
            DB.update(database, sql,
                toSqlNumber(priceUpdate.quantityRequested),
                priceUpdate.getPartType(),
                maxLengthString(priceUpdate.partDescription, 50),
                maxLengthString(priceUpdate.insurerPartNumber, 20),
                toSqlNumber(priceUpdate.insurerListPrice),
                toSqlNumber(priceUpdate.costPrice),
                priceUpdate.quoteNumber,
                toSqlNumber(priceUpdate.lineNumber));
        }

        /// <summary>
        /// The new line's autonumber is its line number, and is reported to the service.
        /// </summary>
        protected void writeRemotePriceUpdateNewLine(CQPriceUpdate priceUpdate)
        {
            // LineNo is left out of the column list, so the database fills it in, and DB.insert's
            // result is taken as that number.
            string sql = @"INSERT INTO [Quote Parts] (QuoteNo, Qty, PartType, Description, PartNo, ListPrice, CostPrice)
VALUES ('{0}', {1}, '{2}', '{3}', '{4}', {5}, {6})";
            int lineNumber = DB.insert(database, sql,
                priceUpdate.quoteNumber,
                toSqlNumber(priceUpdate.quantityRequested),
                priceUpdate.getPartType(),
                maxLengthString(priceUpdate.partDescription, 50),
                maxLengthString(priceUpdate.insurerPartNumber, 20),
                toSqlNumber(priceUpdate.insurerListPrice),
                toSqlNumber(priceUpdate.costPrice));

            // draftItemId tells the service which of its draft items the new line number belongs
            // to.
            PCSoap.updateNewItemLineNo(hash, priceUpdate.draftItemId, lineNumber.ToString());
        }
    }
}
