/*
 * Connects the quote workflow to a Firebird quote database. Quotes queued remotely are read
 * through PCSoap, checked, and turned into header and part lines by SQL queries, and image files
 * on disk are uploaded for them. The constructor registers a connection under the key "vqsigen"
 * plus the hash, and every query in the class passes that key to DB. Quote numbers are left-padded
 * with zeros to seven characters before they are compared with QUOTE_HEADER. The price-update
 * section works in the other direction: updates fetched from PCSoap either overwrite an existing
 * QUOTE_ITEM by its QUI_ID, or insert a new parts line and report its new id back.
 */
using PelnoVik.Database;
using PelnoVik.Processor.Quote;
using PelnoVik.Processor.QuotePackages.VQSIGEN;
using PelnoVik.Tools;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DB = PelnoVik.Database.DB;
using PCSoap = PelnoVik.Soap.PCSoap;

namespace PelnoVik.Processor.QuotePackages
{
    class VQSIGENProcessor : BaseQuotePackageProcessor
    {
        public const int id = 8;

        /// <summary>
        /// Connection key for DB, set once in the constructor and passed as the first argument of
        /// every query.
        /// </summary>
        protected string database = "";

        public VQSIGENProcessor(string hash, string databasePath, string imagesPath, int maxImages)
            : base(hash)
        {
            this.imagesPath = imagesPath;
            this.maxImages = maxImages;

            // Example: hash "ab12" gives the key "vqsigenab12".
            this.database = "vqsigen" + hash;

            DB.add(this.database, new FireBirdDatabase(databasePath, "SYSDBA", "masterkey"));
        }

        /// <summary>
        /// Builds one BaseQuote per quote number that PCSoap.getList returns for this hash. A null
        /// or empty list yields an empty list, and so does any exception, which is logged as a
        /// warning. Callers therefore see a failure the same way as having nothing to update.
        /// </summary>
        override public List<BaseQuote> getQuotesToUpdate()
        {
            List<BaseQuote> quotes = new List<BaseQuote>();
            try
            {
                string[] quoteList = PCSoap.getList(this.hash);
                if (quoteList == null || quoteList.Length == 0) return new List<BaseQuote>();
                foreach (string quote in quoteList)
                {
                    quotes.Add(new BaseQuote(quote));
                }
            }
            catch (Exception e)
            {
                Debug.writeLine("Getting Quotes To Update Failed: " + e.Message, ErrorLevel.Warning, e);

                return new List<BaseQuote>();
            }

            return quotes;
        }

        /// <summary>
        /// Sends the quote numbers as the quotes hold them, not zero-padded, to PCSoap.clearList.
        /// Null or empty input makes no call, and an exception is logged as a warning and not
        /// rethrown.
        /// </summary>
        override public void clearQuoteToUpdate(List<BaseQuote> quotesToUpdate)
        {
            if (quotesToUpdate == null || quotesToUpdate.Count == 0) return;

            try
            {
                List<string> quoteList = new List<string>();
                foreach (BaseQuote quote in quotesToUpdate)
                {
                    quoteList.Add(quote.getQuoteNumber());
                }
                PCSoap.clearList(this.hash, quoteList.ToArray());
            }
            catch (Exception e)
            {
                Debug.writeLine("Clearing list of quotes to update Failed: " + e.Message, ErrorLevel.Warning, e);
            }
        }

        /// <summary>
        /// True when an active, non-archived header with the padded number exists; for example,
        /// quote "4521" is looked up as "0004521".
        /// </summary>
        override public bool isQuoteNumberValid(BaseQuote quote)
        {
            string sql = @"SELECT 
                                qh.QUH_NUMBER 
                            FROM QUOTE_HEADER qh 
                            where qh.QUH_ACTIVE = 1 and qh.QUH_ARCHIVED = 0 and qh.QUH_NUMBER = '{0}'";
            List<Dictionary<string, string>> res = DB.select(this.database, sql, quote.getQuoteNumber().PadLeft(7, '0'));

            return !(res.Count == 0);
        }

        /// <summary>
        /// Reads one header row for the quote and copies it into a service HeaderLines. Every table
        /// is joined with an inner join, so the quote needs a body, vehicle, body type, make,
        /// model, transmission, colour, customer and assessor to return a row. With no matching
        /// row, lines[0] throws ArgumentOutOfRangeException. If several rows match, only the first
        /// is used.
        /// </summary>
        override public PelnoVik.BrilavelService.HeaderLines getHeaderLine(BaseQuote quote)
        {
            string sql = @"SELECT 
    coalesce(QUB_CLAIM_NO,'') as claimNumber,
    (c.CUS_FIRST_NAME || ' ' || c.CUS_LAST_NAME) as customerName,
    (a.ASS_FIRST_NAME || ' ' || a.ASS_LAST_NAME) estimator,
    qh.QUH_NUMBER as quoteNumber,
    qv.QUV_REGO_NO as vehicleRegistration,
    bt.BYT_NAME as vehicleBodyStyle,
    vc.VCR_NAME as vehicleColour,
    vm.VEH_NAME as vehicleMake,
    vmo.VEM_NAME as vehicleModel,
    '' as vehicleModelNumber,
    coalesce(extract(MONTH from qv.QUV_BUILT_DATE),'') as vehicleMonth,
    coalesce(extract(YEAR from qv.QUV_BUILT_DATE),'') as vehicleYear,
    vmo.VEM_SERIES as vehicleSeries,
    vtt.VTT_NAME as vehicleTransmission,
    qv.QUV_VIN as vehicleVIN
FROM QUOTE_HEADER qh
inner join QUOTE_BODY qb on qb.QUB_QUH_ID = qh.QUH_ID
inner join QUOTE_VEHICLE qv on qv.QUV_ID = qh.QUH_QUV_ID
inner join BODY_TYPE bt on bt.BYT_ID = qv.QUV_BYT_ID
inner join VEHICLE_MAKE vm on vm.VEH_ID = qv.QUV_VEH_ID
inner join VEHICLE_MODEL vmo on vmo.VEM_ID = qv.QUV_VEM_ID
inner join VEHICLE_TRANSMISSION_TYPE vtt on vtt.VTT_ID = qv.QUV_VTT_ID 
inner join VEHICLE_COLOUR vc on vc.VCR_ID = qv.QUV_VCR_ID
inner join CUSTOMER c on c.CUS_ID = qh.QUH_CUS_ID
inner join ASSESSOR a on a.ASS_ID = qb.QUB_ASS_ID
where qh.QUH_ACTIVE = 1 and qh.QUH_ARCHIVED = 0 and qh.QUH_NUMBER = '{0}'";

            List<Dictionary<string, string>> lines = DB.select(this.database, sql, quote.getQuoteNumber().PadLeft(7, '0'));
            Dictionary<string, string> line = lines[0];
            PelnoVik.BrilavelService.HeaderLines retLine = new PelnoVik.BrilavelService.HeaderLines();

            // Firebird returns unquoted aliases in upper case, so each alias is upper-cased to
            // match the dictionary keys.
            retLine.ClaimNo = line["claimNumber".ToUpper()];
            retLine.CustName = line["customerName".ToUpper()];
            retLine.EstimatorName = line["estimator".ToUpper()];
            retLine.localAppVersion = "VQSIGEN|v" + Config.getVersion();

            retLine.QuoteNo = line["quoteNumber".ToUpper()];

            retLine.Rego = line["vehicleRegistration".ToUpper()];
            retLine.VehBodyStyle = line["vehicleBodyStyle".ToUpper()];
            retLine.VehColour = line["vehicleColour".ToUpper()];
            retLine.VehMake = line["vehicleMake".ToUpper()];
            retLine.VehModel = line["vehicleModel".ToUpper()];
            retLine.VehModelNo = line["vehicleModelNumber".ToUpper()];

            // Month and year are extracted from QUV_BUILT_DATE and are empty strings when that
            // date is null; the query always returns an empty model number.
            retLine.VehMonth = line["vehicleMonth".ToUpper()];
            retLine.VehYear = line["vehicleYear".ToUpper()];

            retLine.VehSeries = line["vehicleSeries".ToUpper()];
            retLine.VehTransmission = line["vehicleTransmission".ToUpper()];
            retLine.VINNo = line["vehicleVIN".ToUpper()];

            return retLine;
        }

        /// <summary>
        /// Returns one DataLines per item in the 'Parts' category of an active, non-archived quote;
        /// filterPattern is not used. lineNumber is the row's QUI_ID, the same value
        /// writeRemotePriceUpdates uses to find the row it overwrites.
        /// </summary>
        override public PelnoVik.BrilavelService.DataLines[] getDataLines(BaseQuote quote, string filterPattern)
        {
            List<PelnoVik.BrilavelService.DataLines> retLines = new List<PelnoVik.BrilavelService.DataLines>();

            string sql = @"SELECT
    '' as additionalQuoteNumber,
    qi.QUI_DESCRIPTION as description,
    qi.QUI_SIDE as side,
    pt.PTT_NAME as itemType,
    qi.QUI_ID as lineNumber,
    qi.QUI_NUM_UNIT as quantity,
    qi.QUI_PART_NUMBER as partNumber,    
    qi.QUI_UNIT_LIST as partList
FROM QUOTE_ITEM qi
inner join PART_TYPE pt on pt.PTT_ID = qi.QUI_PTT_ID
inner join QUOTE_ITEM_CATEGORY qic on qic.QIC_ID = qi.QUI_QIC_ID
inner join QUOTE_BODY qb on qi.QUI_QUB_ID = qb.QUB_ID
inner join QUOTE_HEADER qh on qh.QUH_ID = qb.QUB_QUH_ID
where qh.QUH_ACTIVE = 1 and qh.QUH_ARCHIVED = 0 and qh.QUH_NUMBER = '{0}' and qic.QIC_NAME = 'Parts';";
            List<Dictionary<string, string>> lines = DB.select(this.database, sql, quote.getQuoteNumber().PadLeft(7, '0'));

            foreach (Dictionary<string, string> line in lines)
            {
                string description = "";

                // A non-blank side becomes a prefix: side "L" and description "Headlamp" give "L/H
                // Headlamp". This is the form findSideString splits apart again when an update
                // comes back.
                if (line["side".ToUpper()].Trim() != "")
                {
                    description = line["side".ToUpper()].Trim() + "/H ";
                }
                PelnoVik.BrilavelService.DataLines retLine = new PelnoVik.BrilavelService.DataLines();

                retLine.AddlQuoteNo = line["additionalQuoteNumber".ToUpper()];
                retLine.Description = description + line["description".ToUpper()];
                retLine.ItemType = line["itemType".ToUpper()];
                retLine.LineNo = line["lineNumber".ToUpper()];
                retLine.LineQty = line["quantity".ToUpper()];
                retLine.PartNR = line["partNumber".ToUpper()];
                // QuoteNo keeps the unpadded number held by the quote, not the padded database
                // value.
                retLine.QuoteNo = quote.getQuoteNumber();
                // TradePrice carries QUI_UNIT_LIST, the column that writeRemotePriceUpdates fills
                // from insurerListPrice.
                retLine.TradePrice = line["partList".ToUpper()];
                
                retLines.Add(retLine);
            }

            return retLines.ToArray();
        }

        public override string getFileFilter(BaseQuote quote)
        {
            return "*.jpg";
        }

        override public void syncPurchaseOrders()
        {
            //noop
        }

        override public void updateLineNumberItems()
        {
            //noop
        }

        #region price updates section

        /// <summary>
        /// Returns the first of L/H, l/h, R/H and r/h found in the description, checked in that
        /// order with case-sensitive Contains, or null if none is found; mixed forms such as "L/h"
        /// are not matched.
        /// </summary>
        string findSideString(string description)
        {
            List<string> sideToFind = new List<string>();
            sideToFind.Add("L/H");
            sideToFind.Add("l/h");
            sideToFind.Add("R/H");
            sideToFind.Add("r/h");
            
            foreach (string side in sideToFind)
            {
                if (description.Contains(side)) return side;
            }
            return null;
        }

        /// <summary>
        /// Removes every occurrence of the side marker and trims only the ends, so "Bumper L/H bar"
        /// becomes "Bumper  bar" with two inner spaces. A null side leaves the text unchanged.
        /// </summary>
        string getCleanDescription(string description, string side)
        {
            if (side == null) return description;
            return description.Replace(side, "").Trim();
        }

        /// <summary>
        /// Keeps the text before the slash, so "r/h" gives "r". Null gives an empty string, which
        /// is what QUI_SIDE receives when no marker was found.
        /// </summary>
        string findSideLetter(string side)
        {
            if (side == null) return "";
            return side.Substring(0, side.IndexOf('/'));
        }

        /// <summary>
        /// Overwrites the QUOTE_ITEM row whose QUI_ID equals the update's line number. Numeric
        /// values pass through toSqlNumber and are placed unquoted, while strings are quoted. The
        /// nett amount is computed in SQL as quantity times list price, for example 3 × 12.50 =
        /// 37.50.
        /// </summary>
        protected void writeRemotePriceUpdates(PelnoVik.Processor.QuotePackages.VQSIGEN.VQSIGENPriceUpdate priceUpdate)
        {
            string sql = @"UPDATE QUOTE_ITEM SET
    QUI_DESCRIPTION = '{1}',
    QUI_SIDE = '{2}',
    QUI_NUM_UNIT  = {3},
    QUI_UNIT_LIST = {4},
    QUI_PART_NUMBER = '{5}',
    QUI_UNIT_TRADE = {6},
    QUI_NETT_AMOUNT = {3} * {4}
where QUI_ID = {0};";

            // Example: "R/H Mirror" is stored as description "Mirror" with side "R".
            string fullDescription = priceUpdate.partDescription;
            // First the side marker, then only the side letter.
            string sideString = this.findSideString(fullDescription);
            fullDescription = this.getCleanDescription(fullDescription, sideString);
            sideString = this.findSideLetter(sideString);

            DB.update(this.database, sql,
                this.toSqlNumber(priceUpdate.lineNumber),
                fullDescription,
                sideString,
                this.toSqlNumber(priceUpdate.quantityRequested),
                this.toSqlNumber(priceUpdate.insurerListPrice),
                priceUpdate.insurerPartNumber,
                this.toSqlNumber(priceUpdate.costPrice)
                );
        }

        /// <summary>
        /// Maps item-type codes to the PART_TYPE names used by the insert's PTT_NAME lookup. "OEM",
        /// any unknown code and null all map to "New".
        /// </summary>
        public string convertItemType(string type)
        {
            switch (type)
            {
                case "OEM":
                    return "New";
                case "Reco":
                    return "Recondition";
                case "AftM":
                    return "After Market";
                case "Used":
                    return "Used";
                default:
                    return "New";
            }
        }

        /// <summary>
        /// Adds a new parts line with INSERT ... SELECT FIRST 1 ... FROM QUOTE_BODY, which yields
        /// one row built from constants and from scalar subqueries keyed on the padded quote
        /// number. QUI_NUMBER, QUI_SEQUENCE and QUI_GROUP each take the quote's current maximum
        /// plus one, and the part type and order status are looked up by name. QUI_ID is inserted
        /// as null, so the new id is read back afterwards and sent to PCSoap for the draft item.
        /// </summary>
        protected void writeRemotePriceUpdateNewLine(PelnoVik.Processor.QuotePackages.VQSIGEN.VQSIGENPriceUpdate priceUpdate)
        {
            string sql = @"insert into QUOTE_ITEM
(QUI_ID, QUI_PTT_ID, QUI_PTG_ID, QUI_ORS_ID, QUI_SUP_ID, QUI_QUB_ID, QUI_QIC_ID, QUI_SIT_ID, 
QUI_NUMBER, QUI_SEQUENCE, QUI_GROUP, QUI_CODE, QUI_DESCRIPTION, QUI_REPORT_ON, QUI_NUM_UNIT, 
QUI_NETT_AMOUNT, QUI_TAX_AMOUNT, QUI_GROSS_AMOUNT, QUI_NOTE, QUI_SIDE, QUI_PART_NUMBER, 
QUI_UNIT_LIST, QUI_UNIT_TRADE, QUI_ALLOWANCE_TYPE, QUI_ALLOWANCE_PERCENTAGE, QUI_STATUS,
QUI_AAMI_ALLOWANCE, QUI_NTAR_BLEND, QUI_NTAR_MASKING, QUI_NTAR_CERAMIC_WORK, QUI_ACTIVE, 
QUI_DELETED,QUI_CREATED_ON, QUI_UPDATED_ON, QUI_CREATED_BY, QUI_UPDATED_BY, QUI_SYS_DATA,
QUI_MTA_PREP_LOADING, QUI_MTA_ALL_OTHER_WELDED_PANEL, QUI_MTA_MAJOR_WELDED_PANEL, 
QUI_MTA_WELDED_PANEL, QUI_PREVIOUS_NETT_AMOUNT, QUI_PREVIOUS_NUM_UNIT)
select
first 1
    null, -- QUI_ID
    (SELECT 
            pt.PTT_ID
        FROM QUOTE_HEADER qh
        inner join PART_TYPE pt on pt.PTT_NAME = '{3}'
        where qh.QUH_NUMBER = '{0}'), -- QUI_PTT_ID
    0, -- QUI_PTG_ID
    (SELECT 
            COALESCE(os.ORS_ID,0)
        FROM QUOTE_HEADER qh
        left join ORDER_TYPE ot on ot.ORT_NAME = 'Parts'
        left join ORDER_STATUS os on ot.ORT_ID = os.ORS_ORT_ID and os.ORS_NAME = '{4}'
        where qh.QUH_NUMBER = '{0}'), -- QUI_ORS_ID
    0, -- QUI_SUP_ID
    (SELECT qb.QUB_ID from QUOTE_BODY qb 
        inner join QUOTE_HEADER qh on qb.QUB_QUH_ID = qh.QUH_ID
        where qh.QUH_NUMBER = '{0}'), -- QUI_QUB_ID
    (SELECT qic.QIC_ID FROM QUOTE_ITEM_CATEGORY qic where qic.QIC_NAME = 'Parts'), -- QUI_QIC_ID
    0,-- QUI_SIT_ID
    (SELECT MAX(qi.QUI_NUMBER) + 1 FROM QUOTE_ITEM qi
        inner join QUOTE_BODY qb on qb.QUB_ID = qi.QUI_QUB_ID
        inner join QUOTE_HEADER qh on qh.QUH_ID = qb.QUB_QUH_ID
        where qh.QUH_NUMBER = '{0}'), -- QUI_NUMBER
    (SELECT MAX(qi.QUI_SEQUENCE) + 1 FROM QUOTE_ITEM qi
        inner join QUOTE_BODY qb on qb.QUB_ID = qi.QUI_QUB_ID
        inner join QUOTE_HEADER qh on qh.QUH_ID = qb.QUB_QUH_ID
        where qh.QUH_NUMBER = '{0}'), -- QUI_SEQUENCE
    (SELECT MAX(qi.QUI_GROUP) + 1 FROM QUOTE_ITEM qi
        inner join QUOTE_BODY qb on qb.QUB_ID = qi.QUI_QUB_ID
        inner join QUOTE_HEADER qh on qh.QUH_ID = qb.QUB_QUH_ID
        where qh.QUH_NUMBER = '{0}'), -- QUI_GROUP
    '', -- QUI_CODE
    '{5}', -- QUI_DESCRIPTION
    0, -- QUI_REPORT_ON
-- QUI_SUBLET_PAY_TYPE
    {1}, -- QUI_NUM_UNIT
    {2} * {1}, -- QUI_NETT_AMOUNT
    10, -- QUI_TAX_AMOUNT
    ({2} * {1} * 1.1), -- QUI_GROSS_AMOUNT
    '', -- QUI_NOTE
    '{7}', -- QUI_SIDE
    '{6}', -- QUI_PART_NUMBER
    {2}, -- QUI_UNIT_LIST
    {8}, -- QUI_UNIT_TRADE
    '', -- QUI_ALLOWANCE_TYPE
    0, -- QUI_ALLOWANCE_PERCENTAGE
    'REP ADD', -- QUI_STATUS
    0, -- QUI_AAMI_ALLOWANCE
    0, -- QUI_NTAR_BLEND
-- QUI_NTAR_PAINT_LOADING
    0, -- QUI_NTAR_MASKING
    0, -- QUI_NTAR_CERAMIC_WORK
    1, -- QUI_ACTIVE
    0, -- QUI_DELETED
    current_timestamp, -- QUI_CREATED_ON
    current_timestamp, -- QUI_UPDATED_ON
    (SELECT FIRST 1 u.USR_ID FROM VQS_USER u where u.USR_USERNAME = 'BrilaVel'), -- QUI_CREATED_BY
    (SELECT FIRST 1 u.USR_ID FROM VQS_USER u where u.USR_USERNAME = 'BrilaVel'), -- QUI_UPDATED_BY
    0, -- QUI_SYS_DATA
    0, -- QUI_MTA_PREP_LOADING
    0, -- QUI_MTA_ALL_OTHER_WELDED_PANEL
    0, -- QUI_MTA_MAJOR_WELDED_PANEL
    0, -- QUI_MTA_WELDED_PANEL
    0, -- QUI_PREVIOUS_NETT_AMOUNT
    0 -- QUI_PREVIOUS_NUM_UNIT
FROM QUOTE_BODY";
            string fullDescription = priceUpdate.partDescription;
            string sideString = this.findSideString(fullDescription);
            fullDescription = this.getCleanDescription(fullDescription, sideString);
            sideString = this.findSideLetter(sideString);
            
            string lineQty = this.toSqlNumber(priceUpdate.quantityRequested);
            string listPrice = this.toSqlNumber(priceUpdate.insurerListPrice);
            // Looked up as an ORDER_STATUS under the 'Parts' order type; if no such status exists,
            // the COALESCE stores 0 as QUI_ORS_ID.
            string orderStatus = "Not Ordered";
            
            // Arguments fill {0} to {8} in order: padded quote number, quantity, list price, part
            // type name, order status, description, part number, side letter and cost price. Gross
            // is list price × quantity × 1.1; for example, list price 100 and quantity 2 give nett
            // 200 and gross 220.
            DB.insert(this.database, sql,
                priceUpdate.quoteNumber.PadLeft(7, '0'),
                lineQty,
                listPrice,
                convertItemType(priceUpdate.itemType),
                orderStatus,
                fullDescription,
                priceUpdate.insurerPartNumber,
                sideString,
                this.toSqlNumber(priceUpdate.costPrice)
                );

            // Finds the quote's row with the highest QUI_NUMBER, which after the insert is the new
            // line, because it was given the previous maximum plus one.
            sql = @"select 
    qi.QUI_ID 
FROM QUOTE_ITEM qi
inner join QUOTE_BODY qb on qb.QUB_ID = qi.QUI_QUB_ID
inner join QUOTE_HEADER qh on qh.QUH_ID = qb.QUB_QUH_ID
where qh.QUH_NUMBER = '{0}'
    and QUI_NUMBER = 
    (SELECT MAX(qi.QUI_NUMBER) FROM QUOTE_ITEM qi
        inner join QUOTE_BODY qb on qb.QUB_ID = qi.QUI_QUB_ID
        inner join QUOTE_HEADER qh on qh.QUH_ID = qb.QUB_QUH_ID
        where qh.QUH_NUMBER = '{0}')";
            List<Dictionary<string, string>> result = DB.select(this.database, sql, priceUpdate.quoteNumber.PadLeft(7, '0'));
            // Zero or several matches log an error and leave the draft item unlinked; exactly one
            // match links draftItemId to the new QUI_ID through PCSoap.
            if (result.Count != 1)
            {
                Debug.writeLine("Failed finding new Id", ErrorLevel.Error);
            }
            else
            {
                Debug.writeLine("New Line Id: " + result[0]["QUI_ID"], ErrorLevel.Information);
                PCSoap.updateNewItemLineNo(hash, priceUpdate.draftItemId, result[0]["QUI_ID"]);
            }
        }

        /// <summary>
        /// Applies every pending price update fetched for this hash. A LineNo of -1 marks a line to
        /// insert; any other value is the QUI_ID of a row to overwrite. An empty fetch returns at
        /// once, and a LineNo that int.Parse cannot read throws and stops the loop, so the updates
        /// after it are not applied.
        /// </summary>
        public override void mergePriceUpdates()
        {
            List<BrilavelService.PriceUpdate> priceUpdates = PCSoap.fetchAllPriceUpdates(this.hash).ToList();
            if (priceUpdates.Count == 0) return;

            foreach (BrilavelService.PriceUpdate data in priceUpdates)
            {
                VQSIGENPriceUpdate priceUpdate = new VQSIGENPriceUpdate(data);
                    
                if (int.Parse(data.LineNo) == -1) writeRemotePriceUpdateNewLine(priceUpdate);
                else writeRemotePriceUpdates(priceUpdate);
            }
        }

        #endregion

        /// <summary>
        /// Uploads the files of the quote's image folder through PCSoap, each compressed into a
        /// string by ImageCompressor. Returns false when imagesPath is empty or when the root
        /// folder or the quote folder is missing. Otherwise it returns true, even when no file was
        /// sent.
        /// </summary>
        override public bool uploadImages(BaseQuote quote, int importId, string filterPattern)
        {
            if (this.imagesPath == "")
            {
                return false;
            }

            Debug.writeLine("Image Path '" + imagesPath + "'", ErrorLevel.Information);
            DirectoryInfo dirInfo = new DirectoryInfo(this.imagesPath);


            if (!dirInfo.Exists)
            {
                Debug.writeLine("Image Path, doest Exist.", ErrorLevel.Error);
                return false;
            }


            // Example: quote "88" gives <root>\0000088\Quote\Images\.
            string quoteImagesDir = dirInfo.FullName
                                        + "\\"
                                        + quote.getQuoteNumber().PadLeft(7, '0')
                                        + "\\Quote\\Images\\";

            Debug.writeLine("Quote Image Directory '" + quoteImagesDir + "'", ErrorLevel.Notice);
            
            DirectoryInfo imagesDir = new DirectoryInfo(quoteImagesDir);
            if (!imagesDir.Exists)
                return false;

            // No file filter is applied here.
            List<FileInfo> images = imagesDir.GetFiles().ToList();

            Debug.writeLine("Found '" + images.Count.ToString() + "' Images.", ErrorLevel.Information);

            // count starts at 1 and is checked before each upload, so at most maxImages files are
            // sent: with 5 allowed and 8 files, 5 are uploaded, and a maxImages of 0 or less sends
            // none. GetFiles does not guarantee an order, so which files are sent is not fixed.
            int count = 1;
            foreach (FileInfo image in images)
            {
                if (count > this.maxImages)
                {
                    Debug.writeLine("Max Images uploaded stoppping.", ErrorLevel.Information);
                    break;
                }
                string b64image = ImageCompressor.compressImageToString(image);
                Debug.writeLine("Uploading Image '" + count + "'  '" + image.Name + "'", ErrorLevel.Notice);
                PCSoap.uploadImage(this.hash, importId, b64image);
                count++;
            }
            return true;
        }
    }
}
