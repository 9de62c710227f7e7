using System;
using System.Collections.Generic;
using System.Linq;
using PelnoVik.Database;
using PelnoVik.Tools;
using Xunit;

namespace PelnoVik.Tests
{
    /// <summary>
    /// MysqlDatabase through DB on the MariaDB server that .ci/setup starts.
    /// </summary>
    public class DatabaseTests
    {
        const string password = "brilavel";

        static string createDatabase()
        {
            // The name is "pelnovik_" followed by the first 8 hex digits of a new GUID. The
            // connection used for CREATE DATABASE has an empty database name, since the database
            // does not exist yet.
            string name = "pelnovik_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            new MysqlDatabase("127.0.0.1", 3306, "root", password, "").update("CREATE DATABASE " + name);
            return name;
        }

        [Fact]
        public void MysqlAddSelectInsertUpdateDeleteWithCleanedArguments()
        {
            // DB is static, so the name "mysql" is registered for the whole test process.
            DB.add("mysql", new MysqlDatabase("127.0.0.1", 3306, "root", password, createDatabase()));
            DB.update("mysql", "CREATE TABLE parts (id INT AUTO_INCREMENT PRIMARY KEY, name VARCHAR(50), price DECIMAL(8,2))");

            // The name holds a single quote, a backslash and double quotes, and reads back
            // unchanged below, so DB cleans the arguments before placing them inside '{0}'. insert
            // returns the new auto-increment id: 1 here and 2 on the next line.
            Assert.Equal(1, DB.insert("mysql", "INSERT INTO parts (name, price) VALUES ('{0}', {1})", "O'Brien \\ \"door\"", 12.5m));
            Assert.Equal(2, DB.insert("mysql", "INSERT INTO parts (name, price) VALUES ('{0}', {1})", "Bonnet", 300));
            // DB.update and DB.delete are expected to return 0 here. The changes themselves are
            // checked by the selects that follow.
            Assert.Equal(0, DB.update("mysql", "UPDATE parts SET price = {0} WHERE name = '{1}'", 310, "Bonnet"));
            // Values come in column order, and DECIMAL(8,2) reads back as the string "12.50".
            Assert.Equal(new[] { "O'Brien \\ \"door\"", "12.50" }, DB.select("mysql", "SELECT name, price FROM parts WHERE id = {0}", 1)[0].Values);
            Assert.Equal("310.00", DB.select("mysql", "SELECT price FROM parts WHERE name = '{0}'", "Bonnet")[0]["price"]);
            Assert.Equal(0, DB.delete("mysql", "DELETE FROM parts WHERE id = {0}", 2));
            Assert.Single(DB.select("mysql", "SELECT id FROM parts"));
            // A failing insert gives its connection back, so the one pooled connection serves on.
            for (int i = 0; i < 3; i++)
                Assert.Throws<Exception>(() => DB.insert("mysql", "INSERT INTO parts (id) VALUES ({0})", 1));
            Assert.Equal("1", DB.select("mysql", "SELECT COUNT(*) AS n FROM information_schema.PROCESSLIST WHERE DB = DATABASE()")[0]["n"]);
            // An unregistered name gives an empty row list for select and 0 for insert, without
            // throwing.
            Assert.Empty(DB.select("no such database", "SELECT 1"));
            Assert.Equal(0, DB.insert("no such database", "SELECT 1"));
        }

        [Fact]
        public void MysqlIncrementalSelectsByRowAndBatch()
        {
            IDatabase database = new MysqlDatabase("127.0.0.1", 3306, "root", password, createDatabase());
            database.update("CREATE TABLE numbers (n INT)");
            database.insert("INSERT INTO numbers VALUES (1), (2), (3), (4), (5)");

            List<string> rows = new List<string>();
            // The callback gets each row as it is read, together with the arguments object passed
            // last ("!"). ORDER BY fixes the order that is asserted.
            database.selectIncremental("SELECT n FROM numbers ORDER BY n", (row, arguments) => rows.Add(row["n"] + arguments), "!");
            List<int> batches = new List<int>();
            // Batches of 2 over 5 rows give 2, 2 and a final short batch of 1, which is still
            // delivered.
            database.selectIncremental("SELECT n FROM numbers", 2, (batch, arguments) => batches.Add(batch.Count), null);

            Assert.Equal(new[] { "1!", "2!", "3!", "4!", "5!" }, rows);
            Assert.Equal(new[] { 2, 2, 1 }, batches);
        }

        [Fact]
        public void MysqlCreatesAndDropsTablesOfEveryColumnType()
        {
            IDatabase database = new MysqlDatabase("127.0.0.1", 3306, "root", password, createDatabase());
            // One column for each ColumnType value, with its index as the third argument. Each
            // name contains a backtick, which createTable must quote.
            List<DatabaseColumn> columns = Enum.GetValues(typeof(DatabaseColumn.ColumnType)).Cast<DatabaseColumn.ColumnType>()
                .Select((type, i) => new DatabaseColumn("c`" + type, type, i)).ToList();

            // The table name contains a space, so it also has to be quoted to be valid.
            database.createTable("all types", columns);
            List<Dictionary<string, string>> described = database.select("SHOW COLUMNS FROM `all types`");
            database.dropTable("all types");

            // The SQL type each column type maps to, in the order SHOW COLUMNS lists the columns.
            Assert.Equal(new[] { "tinyint(1)", "date", "datetime", "decimal(8,4)", "mediumint(9)", "varchar(255)", "time" }, described.Select(c => c["Type"]));
            // The field name keeps its backtick, which shows the identifier was quoted and not
            // altered.
            Assert.Equal("c`COLUMNTYPE_BOOLEAN", described[0]["Field"]);
            // The database was created empty, so after the drop it holds no tables.
            Assert.Empty(database.select("SHOW TABLES"));
        }

        [Fact]
        public void MysqlConnectionSectionsNameTheirSettings()
        {
            // connection5 in the Mysql section names the section that holds the settings. Only
            // server, password and database are set here.
            Config.set("Mysql", "connection5", "shopDatabase");
            Config.set("shopDatabase", "server", "127.0.0.1");
            Config.set("shopDatabase", "password", password);
            Config.set("shopDatabase", "database", createDatabase());

            Assert.Equal("1", new MysqlDatabase(5).select("SELECT 1 AS one")[0]["one"]);
            // No connection6 entry exists, so the constructor is expected to throw.
            Assert.Throws<Exception>(() => new MysqlDatabase(6));
        }

        [Fact]
        public void RedirectedQueriesRunOnTheRemoteDatabaseService()
        {
            // Vendor.get starts the shared StandIn, or reuses it; its HTTP port serves the remote
            // database requests.
            StandIn standIn = Vendor.get();
            DB.add("remote-mysql", new MysqlDatabase("127.0.0.1", 3306, "root", password, createDatabase()));
            DB.add("remote-firebird", new FireBirdDatabase(VQSIGENTests.createDatabase(), "SYSDBA", "masterkey"));
            // DB.server and DB.port point at the StandIn, and the flag sends DB calls over the
            // network to it rather than straight to the registered database.
            DB.server = "127.0.0.1";
            DB.port = standIn.httpPort.ToString();
            DB.redirectToNetwork = true;
            try
            {
                DB.update("remote-mysql", "CREATE TABLE notes (id INT AUTO_INCREMENT PRIMARY KEY, text VARCHAR(20))");
                // The apostrophe in "it's" must survive cleaning and the trip over the network.
                Assert.Equal(1, DB.insert("remote-mysql", "INSERT INTO notes (text) VALUES ('{0}')", "it's"));
                Assert.Equal("it's", DB.select("remote-mysql", "SELECT text FROM notes")[0]["text"]);
                Assert.Equal(0, DB.delete("remote-mysql", "DELETE FROM notes"));
                Assert.Empty(DB.select("remote-mysql", "SELECT text FROM notes"));
                Assert.Equal("Subaru", DB.select("remote-firebird", "SELECT VEH_NAME FROM VEHICLE_MAKE WHERE VEH_ID = {0}", 1)[0]["VEH_NAME"]);
            }
            finally
            {
                // DB is static, so the flag is reset even when an assertion fails; otherwise later
                // tests would also go through the network.
                DB.redirectToNetwork = false;
            }
        }
    }
}
