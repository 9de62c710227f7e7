using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using FirebirdSql.Data.FirebirdClient;
using FirebirdSql.Data.Isql;
using PelnoVik.Database;
using PelnoVik.Processor.Quote;
using PelnoVik.Processor.QuotePackages;
using PelnoVik.Tools;
using VendorStandIn;
using Xunit;

namespace PelnoVik.Tests
{
    /// <summary>
    /// The VQSIGEN package on the Firebird server, with a quote database made from the schema in
    /// stubs/.
    /// </summary>
    public class VQSIGENTests
    {
        /// <summary>
        /// Quote 0000123 has all its joined rows and three items, the third in the Labour category
        /// with no part number; quote 0000124 refers to a 99 that no seeded row carries. The
        /// generator restart makes newly inserted items get IDs from 100.
        /// </summary>
        const string quotes = @"
INSERT INTO BODY_TYPE VALUES (1, 'Sedan');
INSERT INTO VEHICLE_MAKE VALUES (1, 'Subaru');
INSERT INTO VEHICLE_MODEL VALUES (1, 'Impreza', 'G4');
INSERT INTO VEHICLE_TRANSMISSION_TYPE VALUES (1, 'Manual');
INSERT INTO VEHICLE_COLOUR VALUES (1, 'White');
INSERT INTO CUSTOMER VALUES (1, 'Jo', 'Bloggs');
INSERT INTO ASSESSOR VALUES (1, 'Sam', 'Smith');
INSERT INTO PART_TYPE VALUES (1, 'New');
INSERT INTO PART_TYPE VALUES (2, 'After Market');
INSERT INTO QUOTE_ITEM_CATEGORY VALUES (1, 'Parts');
INSERT INTO QUOTE_ITEM_CATEGORY VALUES (2, 'Labour');
INSERT INTO ORDER_TYPE VALUES (1, 'Parts');
INSERT INTO ORDER_STATUS VALUES (5, 1, 'Not Ordered');
INSERT INTO VQS_USER VALUES (7, 'BrilaVel');
INSERT INTO QUOTE_VEHICLE VALUES (1, 'ABC123', '2016-04-01', 'VINX', 1, 1, 1, 1, 1);
INSERT INTO QUOTE_HEADER VALUES (1, '0000123', 1, 0, 1, 1);
INSERT INTO QUOTE_BODY VALUES (1, 1, 'CLM9', 1);
INSERT INTO QUOTE_HEADER VALUES (2, '0000124', 1, 0, 99, 1);
INSERT INTO QUOTE_BODY VALUES (2, 2, 'CLM10', 1);
INSERT INTO QUOTE_ITEM (QUI_ID, QUI_PTT_ID, QUI_QUB_ID, QUI_QIC_ID, QUI_NUMBER, QUI_SEQUENCE, QUI_GROUP, QUI_DESCRIPTION, QUI_SIDE, QUI_NUM_UNIT, QUI_PART_NUMBER, QUI_UNIT_LIST)
    VALUES (1, 1, 1, 1, 1, 1, 1, 'Bumper', 'L', 1, 'B1', 200);
INSERT INTO QUOTE_ITEM (QUI_ID, QUI_PTT_ID, QUI_QUB_ID, QUI_QIC_ID, QUI_NUMBER, QUI_SEQUENCE, QUI_GROUP, QUI_DESCRIPTION, QUI_SIDE, QUI_NUM_UNIT, QUI_PART_NUMBER, QUI_UNIT_LIST)
    VALUES (2, 1, 1, 1, 2, 2, 2, 'Guard', '', 1, 'G1', 150);
INSERT INTO QUOTE_ITEM (QUI_ID, QUI_PTT_ID, QUI_QUB_ID, QUI_QIC_ID, QUI_NUMBER, QUI_SEQUENCE, QUI_GROUP, QUI_DESCRIPTION, QUI_SIDE, QUI_NUM_UNIT, QUI_PART_NUMBER, QUI_UNIT_LIST)
    VALUES (3, 1, 1, 2, 3, 3, 3, 'Paint', '', 1, '', 80);
ALTER SEQUENCE GEN_QUI_ID RESTART WITH 100;
";

        /// <summary>
        /// Makes a quote database on the server and returns its setting, "localhost:/path".
        /// </summary>
        internal static string createDatabase()
        {
            string folder = TestFolder.create();
            // The Firebird server process creates the file, so the folder must be writable by
            // other users.
            Process.Start("chmod", "777 " + folder).WaitForExit();
            string path = Path.Combine(folder, "quotes.fdb");
            string connection = "DataSource=localhost;Database=" + path + ";User=SYSDBA;Password=masterkey";
            FbConnection.CreateDatabase(connection);
            // Schema and seed rows form one script, which is split into statements before the
            // batch runs them.
            FbScript script = new FbScript(File.ReadAllText(Path.Combine(TestFolder.root(), "stubs", "VQSIGEN", "schema.sql")) + quotes);
            script.Parse();
            using (FbConnection c = new FbConnection(connection))
            {
                FbBatchExecution batch = new FbBatchExecution(c);
                batch.AppendSqlStatements(script);
                batch.Execute();
            }
            return "localhost:" + path;
        }

        [Fact]
        public void OnePassSendsQuoteImagesAndMergesPriceUpdates()
        {
            string database = createDatabase();
            string images = TestFolder.create();
            // Images for a quote live under <images>/<quote number>/Quote/Images.
            string quoteImages = Path.Combine(images, "0000123", "Quote", "Images");
            Directory.CreateDirectory(quoteImages);
            foreach (string name in new[] { "1.jpg", "2.jpg", "3.jpg" })
                using (Bitmap bitmap = new Bitmap(30, 20))
                    bitmap.Save(Path.Combine(quoteImages, name), ImageFormat.Jpeg);

            StandInData vendor = new StandInData();
            StandInClient client = StandIn.client("8", database, "", images, "*.jpg", "2");
            // The quote is flagged as "123", while the database holds it as "0000123".
            client.flagged.Add("123");
            client.priceUpdates.Add(Vendor.priceUpdate("123", "2", "d2", "2", "160", "0", "G2", "{\"costPrice\":\"100\",\"partDescn\":\"R/H Guard Panel 16\\\"\",\"itemType\":\"OEM\"}"));
            // Line "-1" with draft ID "dnew" asks for a new line on the quote.
            client.priceUpdates.Add(Vendor.priceUpdate("123", "-1", "dnew", "1", "90", "0", "M7", "{\"costPrice\":\"50\",\"partDescn\":\"L/H Driver's Fog Lamp\",\"itemType\":\"AftM\"}"));
            vendor.clients["vqsigen"] = client;
            using (StandIn standIn = new StandIn(vendor))
            {
                string app = TestFolder.create();
                TestFolder.copyFolder(Path.Combine(TestFolder.root(), "BrilaVelProcessorDebug", "bin", "Debug", "net48"), app);
                File.Copy(Path.Combine(app, "PelnoVik7.08.dll"), Path.Combine(standIn.dllFolder, "PelnoVik7.08.dll"));
                File.WriteAllText(Path.Combine(app, "BrilaVelProcessorDebug.cnf"), "Brilavel.soapUrl=" + standIn.soapUrl + "\nBrilavel.clientHash=vqsigen\n" +
                    "Updater.url=" + standIn.httpUrl + "getDLL\nDebug.stream=8\nDebug.errorLevel=15\n");

                // The run's log becomes the assertion message, so a failed pass shows what the
                // processor printed.
                string log = TestFolder.mono(app, Path.Combine(app, "BrilaVelProcessorDebug.exe"), "");

                StandInReceived received = standIn.received();
                StandInImport sent = received.imports.SingleOrDefault();
                Assert.True(sent != null, log);
                Assert.Equal(new[] { "0000123", "CLM9", "Jo Bloggs", "Sam Smith", "Subaru", "Impreza", "G4", "4", "2016", "White" },
                    new[] { sent.header.QuoteNo, sent.header.ClaimNo, sent.header.CustName, sent.header.EstimatorName, sent.header.VehMake,
                        sent.header.VehModel, sent.header.VehSeries, sent.header.VehMonth, sent.header.VehYear, sent.header.VehColour });
                // Side "L" is sent as an "L/H " prefix, and the Labour item is not sent.
                Assert.Equal(new[] { "L/H Bumper", "Guard" }, sent.lines.OrderBy(l => l.LineNo).Select(l => l.Description));
                Assert.All(sent.lines, l => Assert.Equal("123", l.QuoteNo));
                Assert.Equal(2, sent.imageCount);

                FireBirdDatabase check = new FireBirdDatabase(database, "SYSDBA", "masterkey");
                Dictionary<string, string> updated = check.select("SELECT QUI_DESCRIPTION, QUI_SIDE, QUI_NUM_UNIT, QUI_UNIT_LIST, QUI_NETT_AMOUNT, QUI_PART_NUMBER FROM QUOTE_ITEM WHERE QUI_ID = 2")[0];
                // "R/H " is split off into side "R", and the nett amount is 2 × 160 = 320.
                Assert.Equal(new[] { "Guard Panel 16\"", "R", "2", "160", "320", "G2" }, updated.Values);
                Dictionary<string, string> added = check.select("SELECT QUI_ID, QUI_NUMBER, QUI_DESCRIPTION, QUI_SIDE, QUI_PTT_ID, QUI_ORS_ID, QUI_CREATED_BY FROM QUOTE_ITEM WHERE QUI_PART_NUMBER = 'M7'")[0];
                // The new item gets number 4 after items 1 to 3, side L from "L/H ", part type 2
                // (After Market) from "AftM", order status 5 and creator 7 from the seeded rows.
                Assert.Equal(new[] { "4", "Driver's Fog Lamp", "L", "2", "5", "7" }, added.Values.Skip(1));
                Assert.Contains(received.newLineNumbers, n => n["draftItemID"] == "dnew" && n["newLineNo"] == added["QUI_ID"]);
                // A second processor reading the lines back adds the side prefixes again.
                Assert.Equal(new[] { "L/H Bumper", "R/H Guard Panel 16\"", "L/H Driver's Fog Lamp" },
                    new VQSIGENProcessor("vqsigen-next", database, "", 2).getDataLines(new BaseQuote("123"), "").OrderBy(l => int.Parse(l.LineNo)).Select(l => l.Description));
            }
        }

        [Fact]
        public void QuoteMissingItsJoinedRowsIsValidButHasNoHeader()
        {
            VQSIGENProcessor processor = new VQSIGENProcessor("vqsigen-missing", createDatabase(), "", 2);

            // 124 exists even though a row it joins to is missing, so it is valid; 125 does not
            // exist at all.
            Assert.True(processor.isQuoteNumberValid(new BaseQuote("124")));
            Assert.False(processor.isQuoteNumberValid(new BaseQuote("125")));
            // Without its joined rows the header cannot be built, and getHeaderLine throws
            // instead.
            Assert.Throws<ArgumentOutOfRangeException>(() => processor.getHeaderLine(new BaseQuote("124")));
            // A null item type maps to "New", the same as "OEM".
            Assert.Equal(new[] { "New", "Recondition", "After Market", "Used", "New" },
                new[] { "OEM", "Reco", "AftM", "Used", null }.Select(processor.convertItemType));
        }

        [Fact]
        public void FireBirdConnectionSettingsAndCleaning()
        {
            string database = createDatabase();
            // Connection number 3 names a config section, and that section's database key holds
            // the setting.
            Config.set("FBSQL", "connection3", "quotesDatabase");
            Config.set("quotesDatabase", "database", database);

            Assert.Equal("Subaru", new FireBirdDatabase(3).select("SELECT VEH_NAME FROM VEHICLE_MAKE")[0]["VEH_NAME"]);
            // Nothing is configured for connection 4, and the plain Exception type is what is
            // thrown.
            Assert.Throws<Exception>(() => new FireBirdDatabase(4));
            // clean doubles single quotes, leaves double quotes alone and passes non-strings
            // through unchanged.
            Assert.Equal(new object[] { "O''Neil \"x\"", 2 }, new FireBirdDatabase(database).clean(new object[] { "O'Neil \"x\"", 2 }));
        }
    }
}
