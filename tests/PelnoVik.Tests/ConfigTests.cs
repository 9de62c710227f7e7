/*
 * Checks that ConfigInstance reads "domain.key=value" lines into typed values and keeps unparsed
 * lines, then writes everything back in file order. Changed values stay in place, removed keys
 * drop out and new keys are appended at the end.
 */
using System.IO;
using PelnoVik.Tools;
using Xunit;

namespace PelnoVik.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void RoundTripKeepsCommentsAndBadLinesInOrder()
        {
            string folder = TestFolder.create();
            string file = Path.Combine(folder, "app.cnf");
            // Includes a comment, a line with no "=", and a key containing "clientHash" that does
            // not start with it.
            File.WriteAllText(file, "# comment\nA.text=hello\nbad line\nA.number=42\nA.flag=TRUE\nB.clientHash1=x\nB.clientHash2=y\nB.oldclientHash=z\n");

            ConfigInstance config = new ConfigInstance(file);
            Assert.True(config.read(file));
            Assert.Equal("hello", config.get("A", "text", "default"));
            // A single "domain.key" argument reads the same value as separate domain and key.
            Assert.Equal("hello", config.get("A.text", "default"));
            Assert.Equal(42, config.get("A", "number", 0));
            Assert.Equal((ushort)42, config.get("A", "number", (ushort)0));
            Assert.True(config.get("A", "flag", false));
            Assert.Equal(7, config.get("A", "missing", 7));
            // Matches by prefix, so "oldclientHash" is excluded.
            Assert.Equal(new[] { "clientHash1", "clientHash2" }, config.getDomainKeysStartingWith("B", "clientHash").Keys);

            config.set("A", "text", "changed");
            config.set("C", "added", 5);
            config.remove("A", "flag");
            Assert.False(config.has("A", "flag"));
            Assert.True(config.write(file));
            // Writing into a folder that does not exist returns false instead of throwing.
            Assert.False(config.write(Path.Combine(folder, "missing", "app.cnf")));

            // The comment and the bad line keep their places, A.flag is gone, and C.added is
            // appended last.
            Assert.Equal(new[] { "# comment", "A.text=changed", "bad line", "A.number=42",
                "B.clientHash1=x", "B.clientHash2=y", "B.oldclientHash=z", "C.added=5" }, File.ReadAllLines(file));
        }
    }
}
