/*
 * Checks ReadWriteIniFile on a hand-written file. The file is created through Dir but opened
 * through the backslash InstallPath form, so both forms must reach the same file.
 */
using System.IO;
using SYRAVIO.DalvoLin.Base;
using Xunit;

namespace GetResource.Tests
{
    /// <summary>
    /// ReadWriteIniFile, on the kernel32 stand-in for its reads and writes.
    /// </summary>
    public class IniTests
    {
        [Fact]
        public void ReadsWritesAndDeletesKeysAndSections()
        {
            string file = Package.Dir + "rw.ini";
            File.WriteAllText(file, "[A]\r\nk1=v1\r\nk2=v2\r\n[B]\r\nx=1\r\n");
            ReadWriteIniFile ini = new ReadWriteIniFile(Package.InstallPath + "rw.ini");

            // Section and key are given in a different case from the file, and the read of k1
            // expects the existing key to be replaced.
            ini.WriteString("a", "K1", "new");
            ini.WriteString("A", "k3", "v3");
            ini.WriteString("C", "y", "2");
            Assert.Equal("new", ini.ReadString("A", "k1"));
            Assert.Equal("v3", ini.ReadString("A", "k3"));
            Assert.Equal("2", ini.ReadString("C", "y"));
            Assert.Equal("", ini.ReadString("A", "none"));

            // Deleting keys that section A lacks must leave its other keys intact. A call with no
            // key removes the whole section.
            ini.DeleteValue("A", "1");
            ini.DeleteValue("A", "y");
            ini.DeleteValue("A", "k2");
            ini.DeleteValue("B");
            Assert.Equal("", ini.ReadString("A", "k2"));
            Assert.Equal("", ini.ReadString("B", "x"));
            Assert.Equal("new", ini.ReadString("A", "k1"));
            Assert.Equal("2", ini.ReadString("C", "y"));
        }
    }
}
