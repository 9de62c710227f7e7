/*
 * Reads quotes and part lines from a QuotePlus Access database and writes service price updates
 * back into its PART table. setup can check a user.ddf file against an MD5 hash from the
 * configuration before any quote is handled. The constructor registers the database with DB under
 * "qp" followed by the hash, and every query names that key. Existing lines are updated in place.
 * A new line is numbered here, one above the quote's highest PRT_LINE_NO, rather than by the
 * database, and that number is inserted and then reported to the service.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PelnoVik.BrilavelService;
using PelnoVik.Database;
using PelnoVik.Processor.Quote;
using PelnoVik.Processor.QuotePackages.QP;
using PelnoVik.Soap;
using PelnoVik.Tools;

namespace PelnoVik.Processor.QuotePackages
{
    /// <summary>
    /// Quote package processor for a QuotePlus Access database. Its tables:
    /// QUOTE (QTE_NUMBER, QTE_CLAIM_NO, QTE_OWNER, QTE_ESTIMATOR, QTE_REGO, QTE_MAKE, QTE_MODEL,
    /// QTE_BODY, QTE_COLOUR, QTE_TRANSMISSION, QTE_MONTH, QTE_YEAR, QTE_VIN) and
    /// PART (PRT_QTE_NUMBER, PRT_LINE_NO, PRT_QTY, PRT_TYPE, PRT_DESCRIPTION, PRT_NUMBER, PRT_LIST,
    /// PRT_COST, PRT_TAX_AMT).
    /// </summary>
    class QPProcessor : BaseQuotePackageProcessor
    {
        public const int id = 7;

        protected string database = "";

        public QPProcessor(string hash, string databasePath, string imagesPath, int maxImages)
            : base(hash)
        {
            this.imagesPath = imagesPath;
            this.maxImages = maxImages;

            this.database = "qp" + hash;
            DB.add(this.database, new MSAccessDatabase(databasePath));
        }

        /// <summary>
        /// When QuotePlus.path names a user.ddf (or its folder), its MD5 must equal QuotePlus.hash.
        /// </summary>
        public override bool setup()
        {
            // An empty path, which is also the default passed to Config.get, turns the check off
            // and setup succeeds.
            string path = Config.get("QuotePlus", "path", "");
            if (path == "")
                return true;

            // A folder gets user.ddf appended, so the folder and the file itself name the same
            // file to hash.
            if (Directory.Exists(path))
                path = Path.Combine(path, "user.ddf");

            string expected = Config.get("QuotePlus", "hash", "");
            string actual = Tools.MD5.getMD5HashOfFile(path);
            // The comparison ignores letter case, so a hash written in capitals still matches one
            // in lower case.
            if (String.Compare(actual, expected, true) != 0)
            {
                Debug.writeLine("User.ddf '" + path + "' does not match its configured hash", ErrorLevel.Error);
                // The caller sees only false; the path that failed goes to the debug log at Error
                // level.
                return false;
            }
            return true;
        }

        public override bool isQuoteNumberValid(BaseQuote quote)
        {
            string sql = "SELECT QTE_NUMBER FROM QUOTE WHERE QTE_NUMBER = '{0}'";
            // Exactly one matching row makes the number valid.
            return DB.select(database, sql, quote.getQuoteNumber()).Count == 1;
        }

        public override HeaderLines getHeaderLine(BaseQuote quote)
        {
            string sql = @"SELECT QTE_CLAIM_NO, QTE_OWNER, QTE_ESTIMATOR, QTE_REGO, QTE_MAKE, QTE_MODEL, QTE_BODY,
    QTE_COLOUR, QTE_TRANSMISSION, QTE_MONTH, QTE_YEAR, QTE_VIN
FROM QUOTE WHERE QTE_NUMBER = '{0}'";
            // With no matching row, indexing [0] throws ArgumentOutOfRangeException, so the quote
            // has to be one that isQuoteNumberValid accepts.
            Dictionary<string, string> row = DB.select(database, sql, quote.getQuoteNumber())[0];

            HeaderLines header = new HeaderLines();
            // The header is tagged "QP|v" followed by the value from Config.getVersion.
            header.localAppVersion = "QP|v" + Config.getVersion();
            header.QuoteNo = quote.getQuoteNumber();
            header.ClaimNo = row["QTE_CLAIM_NO"];
            header.CustName = row["QTE_OWNER"];
            header.EstimatorName = row["QTE_ESTIMATOR"];
            header.Rego = row["QTE_REGO"];
            header.VehMake = row["QTE_MAKE"];
            header.VehModel = row["QTE_MODEL"];
            header.VehBodyStyle = row["QTE_BODY"];
            header.VehColour = row["QTE_COLOUR"];
            header.VehTransmission = row["QTE_TRANSMISSION"];
            header.VehMonth = row["QTE_MONTH"];
            header.VehYear = row["QTE_YEAR"];
            header.VINNo = row["QTE_VIN"];
            return header;
        }

        public override DataLines[] getDataLines(BaseQuote quote, string filterPattern)
        {
            // Rows come back in PRT_LINE_NO order; PRT_COST and PRT_TAX_AMT are not selected.
            string sql = @"SELECT PRT_LINE_NO, PRT_QTY, PRT_TYPE, PRT_DESCRIPTION, PRT_NUMBER, PRT_LIST
FROM PART WHERE PRT_QTE_NUMBER = '{0}' ORDER BY PRT_LINE_NO";
            List<DataLines> lines = new List<DataLines>();
            foreach (Dictionary<string, string> row in DB.select(database, sql, quote.getQuoteNumber()))
            {
                DataLines line = new DataLines();
                line.QuoteNo = quote.getQuoteNumber();
                line.AddlQuoteNo = "0";
                line.LineNo = row["PRT_LINE_NO"];
                line.LineQty = row["PRT_QTY"];
                line.ItemType = row["PRT_TYPE"];
                line.Description = row["PRT_DESCRIPTION"];
                line.PartNR = row["PRT_NUMBER"];
                // TradePrice takes the list price PRT_LIST.
                line.TradePrice = row["PRT_LIST"];
                lines.Add(line);
            }
            return lines.ToArray();
        }

        public override string getFileFilter(BaseQuote quote)
        {
            // Quote 4711 gives "4711.*", which matches that name with any extension.
            return quote.getQuoteNumber() + ".*";
        }

        public override void syncPurchaseOrders()
        {
            //noop
        }

        public override void mergePriceUpdates()
        {
            // Updates are handled in the order fetched. A LineNo of -1 means a new part line and
            // any other value an existing one. A non-integer LineNo makes int.Parse throw
            // FormatException, which stops the remaining updates.
            foreach (PriceUpdate data in PCSoap.fetchAllPriceUpdates(hash))
            {
                QPPriceUpdate priceUpdate = new QPPriceUpdate(data);
                if (int.Parse(data.LineNo) == -1)
                    writeRemotePriceUpdateNewLine(priceUpdate);
                else
                    writeRemotePriceUpdates(priceUpdate);
            }
        }

        protected void writeRemotePriceUpdates(QPPriceUpdate priceUpdate)
        {
            // Unlike CQProcessor, PRT_TYPE is left unchanged on an existing line, and PRT_TAX_AMT
            // is set from getRateAmount. The row is matched on quote number and line number
            // together.
            string sql = @"UPDATE PART SET PRT_QTY = {0}, PRT_DESCRIPTION = '{1}', PRT_NUMBER = '{2}', PRT_LIST = {3},
    PRT_COST = {4}, PRT_TAX_AMT = {5}
WHERE PRT_QTE_NUMBER = '{6}' AND PRT_LINE_NO = {7}";
            // Description and part number pass through maxLengthString with limits of 50 and 20;
            // numbers go in unquoted through toSqlNumber.
            DB.update(database, sql,
                toSqlNumber(priceUpdate.quantityRequested),
                maxLengthString(priceUpdate.partDescription, 50),
                maxLengthString(priceUpdate.insurerPartNumber, 20),
                toSqlNumber(priceUpdate.insurerListPrice),
                toSqlNumber(priceUpdate.costPrice),
                toSqlNumber(priceUpdate.getRateAmount()),
                priceUpdate.quoteNumber,
                toSqlNumber(priceUpdate.lineNumber));
        }

        /// <summary>
        /// Appends the line after the quote's highest line number and reports that number.
        /// </summary>
        protected void writeRemotePriceUpdateNewLine(QPPriceUpdate priceUpdate)
        {
            string sql = "SELECT MAX(PRT_LINE_NO) AS maxLine FROM PART WHERE PRT_QTE_NUMBER = '{0}'";
            // Indexing [0] reads the single row that the MAX aggregate returns.
            string maxLine = DB.select(database, sql, priceUpdate.quoteNumber)[0]["maxLine"];
            // An empty maxLine counts as 0, so a quote's first line becomes 1, and a highest line
            // of 7 gives 8. A value that is not an integer makes int.Parse throw.
            int lineNumber = (maxLine == "" ? 0 : int.Parse(maxLine)) + 1;

            // Here the line number is written explicitly, and PRT_TYPE comes from itemType rather
            // than from getPartType.
            sql = @"INSERT INTO PART (PRT_QTE_NUMBER, PRT_LINE_NO, PRT_QTY, PRT_TYPE, PRT_DESCRIPTION, PRT_NUMBER,
    PRT_LIST, PRT_COST, PRT_TAX_AMT)
VALUES ('{0}', {1}, {2}, '{3}', '{4}', '{5}', {6}, {7}, {8})";
            DB.insert(database, sql,
                priceUpdate.quoteNumber,
                lineNumber,
                toSqlNumber(priceUpdate.quantityRequested),
                priceUpdate.itemType,
                maxLengthString(priceUpdate.partDescription, 50),
                maxLengthString(priceUpdate.insurerPartNumber, 20),
                toSqlNumber(priceUpdate.insurerListPrice),
                toSqlNumber(priceUpdate.costPrice),
                toSqlNumber(priceUpdate.getRateAmount()));

            // Reports the number computed above, not DB.insert's return value, which this method
            // ignores.
            PCSoap.updateNewItemLineNo(hash, priceUpdate.draftItemId, lineNumber.ToString());
        }
    }
}
