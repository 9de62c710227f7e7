using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using PelnoVik.BrilavelService;
using PelnoVik.Database;
using PelnoVik.Processor.Quote;
using PelnoVik.Processor.QuotePackages;
using VendorStandIn;
using Xunit;
using static PelnoVik.Tests.FakeDatabase;

namespace PelnoVik.Tests
{
    public class AQProcessorTests
    {
        /// <summary>
        /// Shared by all three price updates; its accountCode and supplierQuoteNr are the part
        /// details carried alongside the numeric fields.
        /// </summary>
        const string partJson = "{\"costPrice\":\"60\",\"accountCode\":\"ACC\",\"supplierQuoteNr\":\"SQ1\",\"itemType\":\"OEM\",\"partDescn\":\"Bumper\",\"lastQuotePackageStatusFlag\":null}";
        const string lineJson = "{\"accountCode\":\"ACC\",\"supplierName\":\"O'Brien Parts\",\"draftItemID\":\"d{0}\",\"lastQuotePackageStatusFlag\":null}";

        /// <summary>
        /// Keys must match the hashes the tests pass to create, since that hash is how a
        /// processor's requests reach its own client state.
        /// </summary>
        public static Dictionary<string, StandInClient> vendorClients()
        {
            StandInClient prices = new StandInClient();
            prices.priceUpdates.Add(Vendor.priceUpdate("1001", "5", "11", "2", "100", "0", "PN5", partJson));
            prices.priceUpdates.Add(Vendor.priceUpdate("1001", "6", "12", "2", "100", "25", "PN6", partJson));
            // "-1" as the line marks the one update the test expects to be inserted; its draft id
            // "13" is then reported back with the new LnSeq.
            prices.priceUpdates.Add(Vendor.priceUpdate("1001", "-1", "13", "1", "80", "0", "PN7", partJson));

            StandInClient orders = new StandInClient();
            orders.purchaseOrders["po-1"] = order("po-1", "PO100-2", "0",
                line("po-1", "3", "2", "0", ""), line("po-1", "2", "2", "-1", ""), line("po-1", "1", "2", "2", "2024-01-20"));
            // The only order with isCredit "1"; the test expects its single line to end with
            // status C.
            orders.purchaseOrders["po-2"] = order("po-2", "PO100(CR3)", "1", line("po-2", "4", "1", "0", ""));

            return new Dictionary<string, StandInClient> {
                { "aq-send", new StandInClient() }, { "aq-images", new StandInClient() }, { "aq-prices", prices }, { "aq-orders", orders } };
        }

        /// <summary>
        /// Every header shares quote 1001 and one order date, so both orders sync against the same
        /// quote.
        /// </summary>
        static OrderData_V2 order(string poId, string poNumber, string isCredit, params PurchaseOrderData_V2[] lines)
        {
            PurchaseOrderHeader_V2 header = new PurchaseOrderHeader_V2();
            header.poID = poId;
            header.poNumber = poNumber;
            header.quoteNr = "1001";
            header.poDate = "2024-01-15";
            header.isCredit = isCredit;
            OrderData_V2 order = new OrderData_V2();
            order.POHeaderLines_V2 = new[] { header };
            order.PODataLines_V2 = lines;
            return order;
        }

        /// <summary>
        /// Only line number, quantities and received date vary; costs, part number and invoice
        /// numbers are fixed so the PartLog totals can be checked.
        /// </summary>
        static PurchaseOrderData_V2 line(string poId, string lineNo, string ordered, string supplied, string received)
        {
            PurchaseOrderData_V2 line = new PurchaseOrderData_V2();
            line.poID = poId;
            line.poNumber = "PO100";
            line.quoteNr = "1001";
            line.LineNo = lineNo;
            line.qtyOrdered = ordered;
            line.qtySupplied = supplied;
            line.qtyCredited = "0";
            line.dateReceived = received;
            line.partCost = "50";
            line.partRetail = "80";
            line.partNr = "P" + lineNo;
            line.supplierInvNr = "INV1";
            line.supplierCreditNr = "CR1";
            line.partDescn = lineJson.Replace("{0}", lineNo);
            return line;
        }

        /// <summary>
        /// Builds the processor as PCUser does, then puts fakes behind its database names.
        /// </summary>
        static Dictionary<string, FakeDatabase> create(string hash, out AQProcessor processor, string imagesPath = "", int maxImages = 10)
        {
            Vendor.get();
            processor = new AQProcessor(hash, "/shop/aq/aqqte.mdb", imagesPath, maxImages);
            Dictionary<string, FakeDatabase> fakes = new Dictionary<string, FakeDatabase>();
            // These six names are every database the processor is given a fake for; a query sent
            // to another name would find no fake.
            foreach (string name in new[] { "aqqte", "aqqtet", "partLog", "aqesttot", "aqjobet2", "aqcred" })
            {
                fakes[name] = new FakeDatabase();
                // Registered as name plus hash, e.g. "aqqte" + "aq-send" = "aqqteaq-send".
                DB.add(name + hash, fakes[name]);
            }
            return fakes;
        }

        /// <summary>
        /// Vehicle and year are the fields the header tests vary; the rest are fixed values the
        /// header copies.
        /// </summary>
        static Dictionary<string, string> ovd(string vehicle, string year)
        {
            return row("Est_no", "1001", "Year", year, "Vehicle", vehicle, "Model", "ZRE", "Transmission", "Auto", "Color", "Red",
                "Vin", "VIN1", "Claim_no", "C1", "Est_by", "Sam", "Owner", "Jo", "Rego", "ABC1");
        }

        [Fact]
        public void SendQuoteSendsHeaderAndLinesFromTheTables()
        {
            AQProcessor processor;
            Dictionary<string, FakeDatabase> fakes = create("aq-send", out processor);
            // Each answer is matched by a fragment of the SQL, here any query containing "FROM
            // ovd".
            fakes["aqqte"].answer("FROM ovd", ovd("Toyota Corolla", "03/2015"));
            fakes["aqqtet"].answer("FROM qtet", row("LnSeq", "1", "Supp_no", "0", "Part_Qty", "2", "ItemType", "3",
                "Desp", " Bumper ", "Part_list", "100", "Part_no", "P1"));

            Assert.True(processor.sendQuote(new BaseQuote("1001"), null));

            StandInImport import = Vendor.get().received().imports.Single(i => i.client == "aq-send");
            Assert.Equal("Toyota", import.header.VehMake);
            Assert.Equal("03", import.header.VehMonth);
            Assert.Equal("ABC1", import.header.Rego);
            Assert.Equal("Bumper", import.lines.Single().Description);
            Assert.Equal("100", import.lines.Single().TradePrice);
            // Only lines flagged Part_cc = 'Y' for the quote are expected to be read.
            Assert.Contains(fakes["aqqtet"].queries, q => q.Contains("WHERE Est_no = 1001 AND Part_cc = 'Y'"));
        }

        /// <summary>
        /// Cases, in order: empty vehicle; a year without "/" kept whole as the month; three slash
        /// parts giving neither; three words as make, model and body; a fourth word ignored; five
        /// words (with a doubled space) filling series as well.
        /// </summary>
        [Theory]
        [InlineData("", "03/2015", "", "", "", "", "03", "2015")]
        [InlineData("Toyota", "2015", "Toyota", "", "", "", "2015", "")]
        [InlineData("Toyota Corolla", "1/2/3", "Toyota", "Corolla", "", "", "", "")]
        [InlineData("Toyota Corolla Sedan", "03/2015", "Toyota", "Corolla", "", "Sedan", "03", "2015")]
        [InlineData("Toyota Corolla Sedan Auto", "03/2015", "Toyota", "Corolla", "", "Sedan", "03", "2015")]
        [InlineData("Toyota  Corolla Ascent Sedan Auto", "03/2015", "Toyota", "Corolla", "Ascent", "Sedan", "03", "2015")]
        public void HeaderSplitsVehicleAndYear(string vehicle, string year, string make, string model, string series, string body, string month, string yearOut)
        {
            AQProcessor processor;
            // Only aqqte is scripted because getHeaderLine is expected to read nothing else.
            create("aq-header", out processor)["aqqte"].answer("FROM ovd", ovd(vehicle, year));

            HeaderLines header = processor.getHeaderLine(new BaseQuote("1001"));

            Assert.Equal(new[] { make, model, series, body, month, yearOut },
                new[] { header.VehMake, header.VehModel, header.VehSeries, header.VehBodyStyle, header.VehMonth, header.VehYear });
        }

        [Fact]
        public void PriceUpdatesWriteListOrTradePricesAndReportTheNewLine()
        {
            AQProcessor processor;
            Dictionary<string, FakeDatabase> fakes = create("aq-prices", out processor);
            // 7 answers the next Part_cc_ln query and 42 answers the LnSeq lookup after the
            // insert, which is why 42 appears as the new line number below.
            fakes["aqqtet"].answer("MAX(Part_cc_ln) + 1", row("partCCLn", "7"))
                .answer("SELECT LnSeq from qtet", row("LnSeq", "42"))
                .answer("Part_ord_status FROM qtet", row("Part_ord_status", "P"));

            processor.mergePriceUpdates();

            // Each line number must get exactly one UPDATE, so Single also catches a duplicate
            // write.
            string listLine = fakes["aqqtet"].queriesWith("LnSeq = 5").Single(q => q.StartsWith("UPDATE"));
            Assert.Contains("Part_list = 200,", listLine);
            Assert.Contains("part_unit_list = 100,", listLine);
            Assert.Contains("Tax_code = 'L'", listLine);
            string tradeLine = fakes["aqqtet"].queriesWith("LnSeq = 6").Single(q => q.StartsWith("UPDATE"));
            Assert.Contains("Part_list = 120,", tradeLine);
            Assert.Contains("part_unit_list = 125,", tradeLine);
            Assert.Contains("Tax_code = 'T'", tradeLine);
            Assert.Single(fakes["aqqtet"].queriesWith("INSERT INTO qtet"));
            Assert.Contains(Vendor.get().received().newLineNumbers, n => n["draftItemID"] == "13" && n["newLineNo"] == "42");
            Assert.Contains(Vendor.get().messages("setQuotePackageStatusFlag"), m => m.Contains("\"draftItemId\":\"11\""));
        }

        [Fact]
        public void PurchaseOrdersWriteLineStatusVersionsAndStatusFlags()
        {
            AQProcessor processor;
            Dictionary<string, FakeDatabase> fakes = create("aq-orders", out processor);
            // "X" is returned for every Part_ord_status read, and the test expects it in the po-1
            // status message.
            fakes["aqqtet"].answer("Part_ord_status FROM qtet", row("Part_ord_status", "X"));

            processor.syncPurchaseOrders();

            Dictionary<string, string> statusOfLine = new Dictionary<string, string>();
            foreach (string line in new[] { "1", "2", "3", "4" })
            {
                string update = fakes["aqqtet"].queriesWith("LnSeq = " + line).Single(q => q.StartsWith("UPDATE qtet"));
                // "Part_ord_status,'" is 17 characters, so the Substring takes the single
                // character right after the opening quote, e.g. 'R'.
                statusOfLine[line] = update.Substring(update.IndexOf("Part_ord_status,'") + 17, 1);
            }
            Assert.Equal(new[] { "R", "P", "O", "C" }, statusOfLine.Values);
            Assert.Contains(fakes["partLog"].queries, q => q.StartsWith("INSERT INTO PartLog") && q.Contains("(1001,2,'ACC','O''Brien Parts'") && q.Contains("'ORD'"));
            Assert.Contains(fakes["partLog"].queries, q => q.StartsWith("INSERT INTO PartLog") && q.Contains("(1001,3,'ACC','O''Brien Parts'") && q.Contains("'RTN'"));
            // Two lines of 2 at 50 still on order, one line of 2 received.
            string partLog = string.Join("\n", fakes["partLog"].queries.Where(q => q.StartsWith("INSERT INTO PartLog")));
            Assert.Matches(@"'ORD',2,\s*200,", partLog);
            Assert.Matches(@"'REC',1,\s*100,", partLog);
            // Both orders belong to quote 1001, so the quote is synced once per order.
            Assert.Equal(2, Vendor.get().received().synced.Count(q => q == "1001"));
            Assert.Contains(Vendor.get().messages("setQuotePackageStatusFlag"), m => m.Contains("\"poID\":\"po-1\"") && m.Contains("\"newStatusFlag\":\"X\""));
            // The credit order's message must not carry draft ids from po-1's lines.
            Assert.Contains(Vendor.get().messages("setQuotePackageStatusFlag"), m => m.Contains("\"poID\":\"po-2\"") && !m.Contains("\"draftItemId\":\"d1\""));
        }

        [Fact]
        public void ControlWordsSendAccountsOrNothing()
        {
            AQProcessor processor;
            Dictionary<string, FakeDatabase> fakes = create("aq-send", out processor);
            fakes["aqcred"].answer("from CompanyDetails", row("CompanyCode", "SUP1", "CompanyName", "Parts Co", "GLCode", "500"));

            // Control words return true without touching any table; the check after it shows no
            // fake saw a query.
            Assert.True(processor.processQuoteRequest(new BaseQuote("update_config"), null));
            Assert.Empty(fakes.Values.SelectMany(f => f.queries));
            Assert.True(processor.processQuoteRequest(new BaseQuote("SendAccounts"), null));

            // The accounts list carries the client hash and the creditor code read from
            // CompanyDetails.
            Assert.Contains(Vendor.get().messages("accountsList"), m => m.Contains("\"hash\":\"aq-send\"") && m.Contains("\"creditorCode\":\"SUP1\""));
        }

        [Fact]
        public void ImageUploadStopsAtMaxImages()
        {
            string images = TestFolder.create();
            // Three images are named after quote 2002 and one after 2003, with real JPEG content
            // from a small blank bitmap.
            foreach (string name in new[] { "2002.a.jpg", "2002.b.jpg", "2002.c.jpg", "2003.jpg" })
                using (Bitmap bitmap = new Bitmap(20, 10))
                    bitmap.Save(Path.Combine(images, name), ImageFormat.Jpeg);
            AQProcessor processor;
            Dictionary<string, FakeDatabase> fakes = create("aq-images", out processor, images, 2);
            fakes["aqqte"].answer("FROM ovd", ovd("Toyota Corolla", "03/2015"));

            Assert.True(processor.sendQuote(new BaseQuote("2002"), null));

            // The limit of 2 passed to create caps the count even though three files start with
            // 2002.
            Assert.Equal(2, Vendor.get().received().imports.Single(i => i.client == "aq-images").imageCount);
        }
    }
}
