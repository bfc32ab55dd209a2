/*
 * Applies one-unit packages through Package.Apply, whose callback always agrees, and checks the
 * files, registry values or log each unit kind leaves. Paths handed to units use '\' as the
 * program does, while the asserts read the same files through Dir with '/'. Replaced and deleted
 * files are expected in Backup under the install root. Modify and Self units are written by hand,
 * as a type byte, names and zip data, through Package.Zipped or a lambda.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;
using GetResource.Update;
using Microsoft.Win32;
using SYRAVIO.DalvoLin.Base;
using Xunit;

namespace GetResource.Tests
{
    /// <summary>
    /// The units of a package, each applied through UpdateFileBase.Update.
    /// </summary>
    public class UnitTests
    {
        /// <summary>
        /// Every test shares Package's single install folder, so file names differ from test to
        /// test.
        /// </summary>
        static string Dir { get { return Package.Dir; } }

        [Fact]
        public void CopyFile_UnpacksTheFileIntoItsFolder_AndMovesTheOldOneToBackup()
        {
            // The unit's folder "copy\" is relative to the install path.
            Directory.CreateDirectory(Dir + "copy");
            File.WriteAllText(Dir + "copy/a.txt", "old");

            string pkg = Package.Write("copy.pkg", new UpdateOneCopyFile(null, null, "copy\\", "a.txt", Package.Zip("new")));

            Assert.True(Package.Apply(pkg));
            Assert.Equal("new", File.ReadAllText(Dir + "copy/a.txt"));
            // The old file lands directly in Backup, not in a copy subfolder.
            Assert.Equal("old", File.ReadAllText(Dir + "Backup/a.txt"));
        }

        [Fact]
        public void DeleteFile_MovesTheFileToBackup()
        {
            File.WriteAllText(Dir + "del.txt", "x");

            Assert.True(Package.Apply(Package.Write("del.pkg", new UpdateOneDeleteFile(null, null, "", "del.txt"))));
            Assert.False(File.Exists(Dir + "del.txt"));
            Assert.Equal("x", File.ReadAllText(Dir + "Backup/del.txt"));
        }

        [Fact]
        public void ComFile_IsCopied_UnregisteredBefore_AndRegisteredAfter()
        {
            // Fills the buffer with the system directory. The regsvr32 found there writes its log
            // in that same folder.
            StringBuilder stubs = new StringBuilder(128);
            UpdateOneComFile.GetSystemDirectory(stubs, 128);
            // Each log line is the arguments, the working folder in parentheses and the file's
            // content at that moment. So "old" shows unregistering ran before the copy, and "com"
            // shows registering ran after.
            string log = stubs + "/regsvr32.log", ran = " (in " + Dir.TrimEnd('/') + "): ";
            File.WriteAllText(Dir + "x.ocx", "old");

            Assert.True(Package.Apply(Package.Write("com.pkg", new UpdateOneComFile(null, null, "", "x.ocx", Package.Zip("com")))));
            Assert.Equal("com", File.ReadAllText(Dir + "x.ocx"));
            Assert.Contains("/u x.ocx /s" + ran + "old\n", File.ReadAllText(log));
            Assert.Contains("/i x.ocx /s" + ran + "com\n", File.ReadAllText(log));
        }

        [Fact]
        public void CreateDir_CreatesTheFolder()
        {
            Assert.True(Package.Apply(Package.Write("dir.pkg", new UpdateOneCreateDir(null, null, "made"))));
            Assert.True(Directory.Exists(Dir + "made"));
        }

        [Fact]
        public void RunExe_WaitsForTheProgramToEnd()
        {
            // A shell script named .exe that writes ran.txt only after sleeping a second. If
            // Update did not wait for it, the file would not exist yet at the assert.
            File.WriteAllText(Dir + "slow.exe", "#!/bin/sh\nsleep 1\necho done > '" + Dir + "ran.txt'\n");
            Process.Start("chmod", "+x " + Dir + "slow.exe").WaitForExit();

            Assert.True(Package.Apply(Package.Write("run.pkg", new UpdateOneRunExe(null, null, "slow.exe"))));
            Assert.Equal("done\n", File.ReadAllText(Dir + "ran.txt"));
        }

        [Fact]
        public void Registry_SetsStringAndIntValues_AndDeletesOne()
        {
            // The key name comes from this run's unique folder name and sits under HKLM\Software.
            string key = "GetResource.Tests\\" + Path.GetFileName(Dir.TrimEnd('/'));
            // The delete unit comes after the set of "gone", so the value must be absent at the
            // end.
            string pkg = Package.Write("reg.pkg",
                new UpdateOneUpdateRegistor(null, null, key, "text", "value"),
                new UpdateOneUpdateRegistor(null, null, key, "number", 42),
                new UpdateOneUpdateRegistor(null, null, key, "gone", "x"),
                new UpdateOneDeleteRegistor(null, null, key, "gone"));

            Assert.True(Package.Apply(pkg));
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey("Software\\" + key))
            {
                Assert.Equal("value", rk.GetValue("text"));
                // 42 is given as an int, so it is read back as an int, not as text.
                Assert.Equal(42, rk.GetValue("number"));
                Assert.Null(rk.GetValue("gone"));
            }

            Registry.LocalMachine.CreateSubKey("Software\\" + key + "\\sub1").Close();
            Registry.LocalMachine.CreateSubKey("Software\\" + key + "\\sub2").Close();
            // Two classes of the same name in different namespaces are each checked to remove one
            // subkey, leaving none.
            GetResource.Update.RegistryLocalMachineSoftware.DeleteRegistryKey("Software\\" + key, "sub1");
            GetResource.Base.RegistryLocalMachineSoftware.DeleteRegistryKey("Software\\" + key, "sub2");
            Assert.Empty(Registry.LocalMachine.OpenSubKey("Software\\" + key).GetSubKeyNames());
        }

        [Fact]
        public void ModifyXml_AddsModifiesAndDeletesNodes()
        {
            File.WriteAllText(Dir + "app.xml", "<root><a id=\"1\">old</a><b id=\"2\"/><d>keep</d><d>drop</d><e id=\"4\"/></root>");
            // Each item gives a parent XPath, an operation, a node name and a value. A property
            // picks the node by attribute, and properties gives new attributes or, with a bare
            // value, new text. The expected result shows the d node with text "drop" removed,
            // although no d has id 0.
            string orders = "<modify><file><type>xml</type><name>app.xml</name><items>"
                + "<item><parent>/root</parent><type>add</type><name>c</name><value>added</value>"
                + "<properties><property><name>id</name><value>3</value></property></properties></item>"
                + "<item><parent>/root</parent><type>modify</type><name>a</name><value/>"
                + "<property><name>id</name><value>1</value></property><properties><value>changed</value></properties></item>"
                + "<item><parent>/root</parent><type>delete</type><name>b</name><value/>"
                + "<property><name>id</name><value>2</value></property></item>"
                + "<item><parent>/root</parent><type>delete</type><name>d</name><value>drop</value>"
                + "<property><name>id</name><value>0</value></property></item>"
                + "<item><parent>/root</parent><type>modify</type><name>e</name><value/>"
                + "<property><name>id</name><value>4</value></property><properties><property><name>k</name><value>v</value></property></properties></item>"
                + "</items></file></modify>";

            // "xml.xml" names the zipped orders, while the file the orders change is app.xml.
            Assert.True(Package.Apply(Package.Write("xml.pkg", Package.Zipped(UpdateOneBase.TypeModify, "xml.xml", orders))));
            XmlDocument doc = new XmlDocument();
            doc.Load(Dir + "app.xml");
            // The added c node comes last, and e keeps its id while gaining k.
            Assert.Equal("<root><a id=\"1\">changed</a><d>keep</d><e id=\"4\" k=\"v\" /><c id=\"3\">added</c></root>", doc.DocumentElement.OuterXml);
        }

        [Fact]
        public void ModifyIni_WritesAndDeletesKeysAndSections()
        {
            File.WriteAllText(Dir + "app.ini", "[S]\r\nk1=v1\r\nk3=v3\r\n[Old]\r\nz=1\r\n");
            // An item with an empty name deletes its whole section, here Old.
            string orders = "<modify><file><type>ini</type><name>app.ini</name><items>"
                + "<item><type>add</type><parent>S</parent><name>k2</name><value>v2</value></item>"
                + "<item><type>modify</type><parent>S</parent><name>k1</name><value>changed</value></item>"
                + "<item><type>delete</type><parent>S</parent><name>k3</name></item>"
                + "<item><type>delete</type><parent>Old</parent><name></name></item>"
                + "</items></file></modify>";

            Assert.True(Package.Apply(Package.Write("ini.pkg", Package.Zipped(UpdateOneBase.TypeModify, "ini.xml", orders))));
            ReadWriteIniFile ini = new ReadWriteIniFile(Package.InstallPath + "app.ini");
            Assert.Equal("changed", ini.ReadString("S", "k1"));
            Assert.Equal("v2", ini.ReadString("S", "k2"));
            Assert.Equal("", ini.ReadString("S", "k3"));
            Assert.Equal("", ini.ReadString("Old", "z"));
        }

        [Fact]
        public void Self_UnpacksIntoTemp_AndListsItInUserIni()
        {
            byte[] data = Package.Zip("new updater");
            // The layout is a type byte, the file name, the target folder, the data length and the
            // zip data.
            Action<BinaryWriter> self = bw => { bw.Write(UpdateOneBase.TypeSelf); bw.Write("GetResource.exe"); bw.Write("bin\\"); bw.Write(data.Length); bw.Write(data); };
            // NewUpdateFile already lists one entry. The new one is expected after a comma, as
            // name$folder.
            File.WriteAllText(Dir + "User.ini", "[SystemInfo]\r\nNewUpdateFile=Other.dll$\r\n");

            Assert.True(Package.Apply(Package.Write("self.pkg", self)));
            // The new updater is unpacked into Temp, not into its target folder.
            Assert.Equal("new updater", File.ReadAllText(Dir + "Temp/GetResource.exe"));
            Assert.Equal("Other.dll$,GetResource.exe$bin\\", new ReadWriteIniFile(Package.InstallPath + "User.ini").ReadString("SystemInfo", "NewUpdateFile"));
        }

        [Fact]
        public void UnzipFile_ReportsAMissingPackage_AndABrokenOneFailsItsUnit()
        {
            // -1 reports a missing input package.
            Assert.Equal(-1, ZipUnzipFile.UnzipFile(Dir + "missing.zip", Dir + "out.txt"));
            // Bytes that are not zip data fail the unit, so the whole apply returns false.
            Assert.False(Package.Apply(Package.Write("broken.pkg", new UpdateOneCopyFile(null, null, "", "broken.txt", Encoding.ASCII.GetBytes("not zip data")))));
        }
    }
}
