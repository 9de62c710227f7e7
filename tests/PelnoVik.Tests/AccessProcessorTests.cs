using System.Collections.Generic;
using System.IO;
using System.Linq;
using PelnoVik.BrilavelService;
using PelnoVik.Database;
using PelnoVik.Processor.Quote;
using PelnoVik.Processor.QuotePackages;
using PelnoVik.Tools;
using VendorStandIn;
using Xunit;
using static PelnoVik.Tests.FakeDatabase;

namespace PelnoVik.Tests
{
    /// <summary>
    /// Exists only to expose the protected getColumnType; the file name is never opened by the
    /// tests shown.
    /// </summary>
    internal class AccessProbe : MSAccessDatabase
    {
        public AccessProbe() : base("probe.mdb") { }
        public DatabaseColumn.ColumnType type(string accessType) { return getColumnType(accessType); }
    }

    public class AccessProcessorTests
    {
        /// <summary>
        /// The apostrophe in "Door O'Brien" checks that each processor doubles it in SQL; the
        /// markup fields feed O4B's markup rules.
        /// </summary>
        const string partJson = "{\"costPrice\":\"60\",\"itemType\":\"AftM\",\"partDescn\":\"Door O'Brien\",\"lastQuotePackageStatusFlag\":null,\"typeOfMarkup\":\"ListEqualsDealerList\",\"doesListPriceIncludeMarkup\":\"1\",\"markupPercentage\":\"0\"}";

        public static Dictionary<string, StandInClient> vendorClients()
        {
            Dictionary<string, StandInClient> clients = new Dictionary<string, StandInClient>();
            // Draft ids are prefixed with the client name so each processor's reported new line
            // can be told apart in the shared received log.
            foreach (string name in new[] { "o4b", "qp", "cq" })
            {
                StandInClient client = new StandInClient();
                client.priceUpdates.Add(Vendor.priceUpdate("Q1", "3", name + "-d3", "2", "120", "10", "Parallel", partJson));
                client.priceUpdates.Add(Vendor.priceUpdate("Q1", "-1", name + "-dnew", "1", "80", "0", "Used", partJson));
                clients[name] = client;
            }
            // Flagged quote numbers are what getQuotesToUpdate returns for ppg.
            StandInClient ppg = new StandInClient();
            ppg.flagged.AddRange(new[] { "P1", "P2" });
            clients["ppg"] = ppg;
            return clients;
        }

        /// <summary>
        /// O4BProcessor's constructor adds columns to its Access database, which Mono can't open, so
        /// the processor is made without it and given the fields the constructor sets.
        /// </summary>
        static O4BProcessor o4b(FakeDatabase fake)
        {
            Vendor.get();
            // GetUninitializedObject runs no constructor and leaves every field at its default, so
            // any field the tested methods read must be set below.
            O4BProcessor processor = (O4BProcessor)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(O4BProcessor));
            // Each name must match a non-public instance field exactly; GetField returns null for
            // a missing one and SetValue then throws.
            foreach (KeyValuePair<string, object> field in new Dictionary<string, object> { { "hash", "o4b" }, { "database", "O4BDatabase" },
                { "billTo", "Bill" }, { "maxImages", 5 }, { "imagesPath", "" }, { "newLineNumbers", new Dictionary<string, string>() } })
                typeof(O4BProcessor).GetField(field.Key, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(processor, field.Value);
            // The key equals the "database" field set above, which is the name the processor looks
            // its database up by.
            DB.add("O4BDatabase", fake);
            return processor;
        }

        /// <summary>
        /// Finds a non-public instance method by name only, so an overloaded name would make
        /// GetMethod throw AmbiguousMatchException.
        /// </summary>
        static object call(object target, string method, params object[] arguments)
        {
            return target.GetType().GetMethod(method, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(target, arguments);
        }

        static StandInImport import(string client)
        {
            return Vendor.get().received().imports.Single(i => i.client == client);
        }

        [Fact]
        public void O4BSendsQuoteFromQuotationsAndParts()
        {
            FakeDatabase fake = new FakeDatabase();
            O4BProcessor processor = o4b(fake);
            // Three answers: the quote number lookup, the vehicle row and one part row with padded
            // text.
            fake.answer("from Quotations where", row("Sales Order Number", "Q1"))
                .answer("FROM Quotations q", row("Registration", "R1", "Make", "Mazda", "Model", "3", "BodyType", "Hatch", "BodyDoors", "5",
                    "Colour", "Blue", "VIN", "V1", "makeMonthYear", "06/2018", "makeYear", "2018", "Transmission", "Manual",
                    "OwnersName", "Jo", "EstimatorName", "Sam", "ClaimNo", "C9"))
                .answer("FROM [Quotation Parts] p", row("PItemNo", " 4 ", "Qty", "1", "PartType", "OEM", "Description", "Mirror ", "List", "55", "PartNo", "M1"));

            Assert.True(processor.sendQuote(new BaseQuote("Q1"), null));

            StandInImport sent = import("o4b");
            Assert.Equal(new[] { "Mazda", "06", "2018", "Hatch" }, new[] { sent.header.VehMake, sent.header.VehMonth, sent.header.VehYear, sent.header.VehBodyStyle });
            // PItemNo " 4 " and "Mirror " arrive trimmed.
            Assert.Equal(new[] { "4", "Mirror", "55" }, new[] { sent.lines.Single().LineNo, sent.lines.Single().Description, sent.lines.Single().TradePrice });
        }

        [Fact]
        public void O4BPriceUpdatesChangeALineAndReportNewLinesAfterwards()
        {
            FakeDatabase fake = new FakeDatabase();
            // The next inserted row's id is 77, which the test expects to be reported as the new
            // line number.
            fake.nextInsertId = 77;
            // maxItemNo 6 makes the inserted item number '7'.
            O4BProcessor processor = o4b(fake.answer("AS maxItemNo", row("maxItemNo", "6")));

            processor.mergePriceUpdates();
            // mergePriceUpdates alone reports nothing; the report waits for updateLineNumberItems.
            Assert.DoesNotContain(Vendor.get().received().newLineNumbers, n => n["client"] == "o4b");
            processor.updateLineNumberItems();

            string update = fake.queriesWith("UPDATE [Quotation Parts]").Single();
            Assert.Contains("PartType = 'NG'", update);
            Assert.Contains("[Description] = 'Door O''Brien'", update);
            // The update named line "3" targets item 3; its part type "Parallel" is written as
            // 'NG'.
            Assert.Contains("WHERE [PItemNo] = 3;", update);
            // The "-1" update is inserted as item '7' with quantity 1 and type 'U' for "Used".
            Assert.Contains("('Q1','7',1,'U'", fake.queriesWith("insert into [Quotation Parts]").Single());
            Assert.Contains(Vendor.get().received().newLineNumbers, n => n["draftItemID"] == "o4b-dnew" && n["newLineNo"] == "77");
        }

        [Fact]
        public void O4BRules()
        {
            FakeDatabase fake = new FakeDatabase();
            O4BProcessor probe = o4b(fake);
            // "06/2018" gives "06", a bare "2018" is kept, and "1/2/3" gives "".
            Assert.Equal(new[] { "06", "2018", "" }, new[] { "06/2018", "2018", "1/2/3" }.Select(m => call(probe, "getVehicleMonth", m)));
            // "Second Hand" maps to SH; "Other" falls back to AM for an AftM item and OEM
            // otherwise.
            Assert.Equal(new[] { "SH", "AM", "OEM" }, new[] { call(probe, "translateBrilaVelItemType", "Second Hand", "AftM"),
                call(probe, "translateBrilaVelItemType", "Other", "AftM"), call(probe, "translateBrilaVelItemType", "Other", "Other") });

            PurchaseOrderData_V2 line = new PurchaseOrderData_V2();
            line.LineNo = "8";
            line.partDescn = "{\"listPriceExtendedByQty\":\"150\",\"costPriceExtendedByQty\":\"100\"}";
            // With no markup row answered, toggle is "4" and rate "0".
            Assert.Equal("4", probe.calculateMarkUpToggle("J1", null, line, null));
            Assert.Equal("0", probe.calculateMarkUpRate("J1", null, line, null));
            fake.answer("from [Quotation Parts]", row("PTypeOfMarkup", "ListEqualsCostPlusPercentage", "PDoesListPriceIncludeMarkup", "1", "PMarkupPercentage", "20.0"));
            Assert.Equal("3", probe.calculateMarkUpToggle("J1", null, line, null));
            // Clears the earlier answer, since it matches the same SQL fragment and would
            // otherwise still be returned.
            fake.answers.Clear();
            fake.answer("from [Quotation Parts]", row("PTypeOfMarkup", "ListEqualsDealerList", "PDoesListPriceIncludeMarkup", "1", "PMarkupPercentage", "0"));
            Assert.Equal("1", probe.calculateMarkUpToggle("J1", null, line, null));
            // 0.5 matches (150 − 100) / 100 from the extended list and cost prices in partDescn.
            Assert.Equal("0.5", probe.calculateMarkUpRate("J1", null, line, null));
            line.partDescn = "{\"listPriceExtendedByQty\":\"150\",\"costPriceExtendedByQty\":\"0\"}";
            // A zero cost gives rate "0" rather than a division by zero.
            Assert.Equal("0", probe.calculateMarkUpRate("J1", null, line, null));
        }

        [Fact]
        public void QPSendsQuoteAndWritesPriceUpdatesWithTaxAmount()
        {
            Vendor.get();
            // Unlike O4B, QP's constructor is run directly.
            QPProcessor processor = new QPProcessor("qp", "/shop/qp.mdb", "", 5);
            FakeDatabase fake = new FakeDatabase();
            // "qp" + "qp": the database name followed by the hash.
            DB.add("qpqp", fake);
            fake.answer("AS maxLine", row("maxLine", "4"))
                .answer("SELECT QTE_NUMBER FROM QUOTE", row("QTE_NUMBER", "Q1"))
                .answer("FROM QUOTE WHERE", row("QTE_CLAIM_NO", "C1", "QTE_OWNER", "Jo", "QTE_ESTIMATOR", "Sam", "QTE_REGO", "R1", "QTE_MAKE", "Ford",
                    "QTE_MODEL", "Focus", "QTE_BODY", "Sedan", "QTE_COLOUR", "Red", "QTE_TRANSMISSION", "Auto", "QTE_MONTH", "02", "QTE_YEAR", "2017", "QTE_VIN", "V2"))
                .answer("FROM PART WHERE", row("PRT_LINE_NO", "1", "PRT_QTY", "2", "PRT_TYPE", "OEM", "PRT_DESCRIPTION", "Grille", "PRT_NUMBER", "G1", "PRT_LIST", "90"));

            Assert.True(processor.sendQuote(new BaseQuote("Q1"), null));
            processor.mergePriceUpdates();

            StandInImport sent = import("qp");
            Assert.Equal(new[] { "Ford", "Focus", "QP|v" + Config.getVersion() }, new[] { sent.header.VehMake, sent.header.VehModel, sent.header.localAppVersion });
            Assert.Equal("Grille", sent.lines.Single().Description);
            Assert.Contains("PRT_TAX_AMT = 12 WHERE PRT_QTE_NUMBER = 'Q1' AND PRT_LINE_NO = 3", fake.queriesWith("UPDATE PART").Single());
            Assert.Contains("VALUES ('Q1', 5, 1, 'AftM', 'Door O''Brien', 'Used', 80, 60, 0)", fake.queriesWith("INSERT INTO PART").Single());
            Assert.Contains(Vendor.get().received().newLineNumbers, n => n["draftItemID"] == "qp-dnew" && n["newLineNo"] == "5");
        }

        [Fact]
        public void QPSetupChecksUserDdfAgainstItsHash()
        {
            // The hash "qp-setup" has no client in vendorClients; setup is tested on config alone.
            QPProcessor processor = new QPProcessor("qp-setup", "/shop/qp.mdb", "", 5);
            string folder = TestFolder.create();
            File.WriteAllText(Path.Combine(folder, "user.ddf"), "users");
            try
            {
                // With no QuotePlus path configured, setup succeeds.
                Assert.True(processor.setup());
                Config.set("QuotePlus", "path", folder);
                // The expected hash is the MD5 of the file's text "users", given in upper case.
                Config.set("QuotePlus", "hash", MD5.getMD5Hash("users").ToUpper());
                Assert.True(processor.setup());
                Config.set("QuotePlus", "hash", MD5.getMD5Hash("changed"));
                // A hash of other text fails, so setup compares against user.ddf's actual
                // contents.
                Assert.False(processor.setup());
            }
            finally
            {
                // Only the path is removed; the QuotePlus hash set above stays in Config.
                Config.remove("QuotePlus", "path");
            }
        }

        [Fact]
        public void CQSendsQuoteAndWritesPriceUpdatesWithPartType()
        {
            Vendor.get();
            // The fifth argument is the file filter that getFileFilter returns below.
            CQProcessor processor = new CQProcessor("cq", "/shop/cq.mdb", "", "", "*.png", 5);
            FakeDatabase fake = new FakeDatabase();
            // The inserted row's id 31 becomes the reported new line number.
            fake.nextInsertId = 31;
            DB.add("cqcq", fake);
            fake.answer("SELECT QuoteNo FROM [Quotes]", row("QuoteNo", "Q1"))
                .answer("FROM [Quotes] WHERE", row("ClaimNo", "C1", "Owner", "Jo", "Assessor", "Sam", "Rego", "R1", "Make", "Kia",
                    "Model", "Rio", "BodyStyle", "Hatch", "Colour", "Red", "Transmission", "Auto", "BuildMonth", "02", "BuildYear", "2017", "VIN", "V3"))
                .answer("FROM [Quote Parts] WHERE", row("LineNo", "1", "Qty", "2", "PartType", "3", "Description", "Lamp", "PartNo", "L1", "ListPrice", "70"));

            Assert.True(processor.sendQuote(new BaseQuote("Q1"), null));
            processor.mergePriceUpdates();

            StandInImport sent = import("cq");
            Assert.Equal(new[] { "Kia", "Rio", "Lamp" }, new[] { sent.header.VehMake, sent.header.VehModel, sent.lines.Single().Description });
            // The configured filter is returned unchanged for the quote.
            Assert.Equal("*.png", processor.getFileFilter(new BaseQuote("Q1")));
            Assert.Contains("PartType = '3'", fake.queriesWith("UPDATE [Quote Parts]").Single());
            Assert.Contains("VALUES ('Q1', 1, '2', 'Door O''Brien', 'Used', 80, 60)", fake.queriesWith("INSERT INTO [Quote Parts]").Single());
            Assert.Contains(Vendor.get().received().newLineNumbers, n => n["draftItemID"] == "cq-dnew" && n["newLineNo"] == "31");
        }

        [Fact]
        public void PPGListsQuotesWithImportStatusAndSendsThem()
        {
            Vendor.get();
            PPGProcessor processor = new PPGProcessor("ppg", "/shop/ppg.mdb", "", 5);
            FakeDatabase fake = new FakeDatabase();
            DB.add("ppgppg", fake);
            // The P2 answer has no rows, which the test expects to show as an empty import status.
            fake.answer("SELECT ImportStatus FROM Quotes WHERE QuoteNumber = 'P1'", row("ImportStatus", "Imported"))
                .answer("SELECT ImportStatus FROM Quotes WHERE QuoteNumber = 'P2'")
                .answer("SELECT QuoteNumber FROM Quotes", row("QuoteNumber", "P1"))
                .answer("FROM Quotes WHERE", row("ClaimNumber", "C1", "CustomerName", "Jo", "EstimatorName", "Sam", "Registration", "R1", "Make", "Audi",
                    "Model", "A3", "BodyStyle", "Hatch", "Colour", "Red", "Transmission", "Auto", "BuildMonth", "02", "BuildYear", "2017", "VIN", "V4"))
                .answer("FROM QuoteLines WHERE", row("LineNumber", "1", "Quantity", "1", "ItemType", "OEM", "Description", "Bonnet", "PartNumber", "B1", "ListPrice", "300"));

            List<PPGQuote> quotes = processor.getQuotesToUpdate().Cast<PPGQuote>().ToList();
            // One quote per flagged number, in flagged order: P1 found as "Imported", P2 as "".
            Assert.Equal(new[] { "Imported", "" }, quotes.Select(q => q.getImportStatus()));
            Assert.True(processor.sendQuote(quotes[0], null));

            StandInImport sent = import("ppg");
            Assert.Equal(new[] { "Audi", "Bonnet", "300" }, new[] { sent.header.VehMake, sent.lines.Single().Description, sent.lines.Single().TradePrice });
        }

        [Fact]
        public void AccessCleansQuotesMapsColumnTypesAndReadsConnectionSections()
        {
            AccessProbe probe = new AccessProbe();
            // Single and double quotes in strings are doubled; the number and null pass through
            // unchanged.
            Assert.Equal(new object[] { "O''Neil \"\"x\"\"", 5, null }, probe.clean(new object[] { "O'Neil \"x\"", 5, null }));
            // Access type codes 3, 5, 7, 11 and 130 map to integer, decimal, date, boolean and
            // string; any other code such as 72 throws.
            Assert.Equal(new[] { DatabaseColumn.ColumnType.COLUMNTYPE_INTEGER, DatabaseColumn.ColumnType.COLUMNTYPE_DECIMAL,
                DatabaseColumn.ColumnType.COLUMNTYPE_DATE, DatabaseColumn.ColumnType.COLUMNTYPE_BOOLEAN, DatabaseColumn.ColumnType.COLUMNTYPE_STRING },
                new[] { probe.type("3"), probe.type("5"), probe.type("7"), probe.type("11"), probe.type("130") });
            Assert.Throws<System.Exception>(() => probe.type("72"));

            // connectionN in the MSAccess section names another section holding that connection's
            // settings.
            Config.set("MSAccess", "connection4", "shopAccess");
            Config.set("shopAccess", "database", "/shop/aq.mdb");
            Assert.Equal("/shop/aq.mdb", new MSAccessDatabase(4).getJSONConnectionDetails()["database"]);
            // No connection5 is configured, so construction throws.
            Assert.Throws<System.Exception>(() => new MSAccessDatabase(5));
        }
    }
}
