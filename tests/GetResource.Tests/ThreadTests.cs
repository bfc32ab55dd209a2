/*
 * Drives ThreadGetInfoFromInternet end to end against Server, which records every progress message
 * and sets Ended when status 2 arrives. The tests treat status 2 as the end of the work. The
 * constructor starts the work, so each test only constructs it and waits. WriteList builds real
 * packages in Package.Dir and lists them in User.ini as an address, a tab and a time. Dispose
 * removes User.ini and Temp so one test's list cannot reach the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using GetResource.Update;
using SYRAVIO.DalvoLin.Base;
using Xunit;

namespace GetResource.Tests
{
    /// <summary>
    /// The download list: ThreadGetInfoFromInternet reads User.ini and keeps Temp\ in
    /// Application.StartupPath, which in a test is the test host's folder; both are removed after each test.
    /// </summary>
    public class ThreadTests : IDisposable
    {
        class Server : IThreadServer
        {
            public readonly List<string> Shown = new List<string>();
            public readonly ManualResetEvent Ended = new ManualResetEvent(false);
            /// <summary>
            /// OnShow runs on the worker thread inside ShowProgress, letting a test act at a chosen
            /// message.
            /// </summary>
            public Action<string> OnShow = Info => { };

            public bool ShowProgress(string Info)
            {
                Shown.Add(Info);
                OnShow(Info);
                return true;
            }

            public void ThreadStatusChange(int nTag)
            {
                if (nTag == 2)
                    Ended.Set();
            }
        }

        /// <summary>
        /// The same User.ini is reached two ways: with '/' for File calls, and with '\' for
        /// ReadWriteIniFile, as the program names it.
        /// </summary>
        static readonly string StartupDir = Application.StartupPath + "/";
        readonly ReadWriteIniFile m_UserIni = new ReadWriteIniFile(Application.StartupPath + "\\User.ini");

        public void Dispose()
        {
            File.Delete(StartupDir + "User.ini");
            if (Directory.Exists(StartupDir + "Temp"))
                Directory.Delete(StartupDir + "Temp", true);
        }

        /// <summary>Writes User.ini with one entry a package, each a CopyFile of "&lt;name&gt;.txt"; returns the entries' times.</summary>
        string[] WriteList(params string[] Names)
        {
            string[] times = new string[Names.Length];
            // Only the count is written by hand. The entries are added through ReadWriteIniFile.
            File.WriteAllText(StartupDir + "User.ini", "[SystemInfo]\r\nUpdateFileCount=" + Names.Length + "\r\n");
            for (int i = 0; i < Names.Length; i++)
            {
                // Each package holds one CopyFile unit that unzips "<name>.txt", whose text is the
                // name, into the install root.
                string pkg = Package.Write(Names[i] + ".pkg", new UpdateOneCopyFile(null, null, "", Names[i] + ".txt", Package.Zip(Names[i])));
                // Entry i gets day i + 1, so the first entry carries the earliest time.
                times[i] = new DateTime(2026, 1, i + 1, 10, 0, 0).ToString();
                m_UserIni.WriteString("SystemInfo", "UpdateFile" + (i + 1), pkg + "\t" + times[i]);
            }
            return times;
        }

        /// <summary>
        /// Waits at most 30 seconds for status 2, so a stuck thread fails the test instead of
        /// hanging it.
        /// </summary>
        static Server Run(Server server = null)
        {
            server = server ?? new Server();
            new ThreadGetInfoFromInternet(server);
            Assert.True(server.Ended.WaitOne(30000));
            return server;
        }

        [Fact]
        public void DownloadsAndAppliesEachEntry_AndRecordsItInUserIni()
        {
            string[] times = WriteList("list1", "list2");

            Server server = Run();

            Assert.Equal("list1", File.ReadAllText(Package.Dir + "list1.txt"));
            Assert.Equal("list2", File.ReadAllText(Package.Dir + "list2.txt"));
            Assert.Equal("", m_UserIni.ReadString("SystemInfo", "UpdateFile1"));
            Assert.Equal("", m_UserIni.ReadString("SystemInfo", "UpdateFile2"));
            Assert.Equal("0", m_UserIni.ReadString("SystemInfo", "UpdateFileCount"));
            // ResourceTime is expected one second after the earliest entry's time, times[0].
            Assert.Equal(DateTime.Parse(times[0]).AddSeconds(1), DateTime.Parse(m_UserIni.ReadString("SystemInfo", "ResourceTime")));
            // list2 is shown as file 1 of 2, so entries are fetched from the highest number down.
            Assert.Contains("下载文件：第1个，共2个 list2.pkg", server.Shown);
            Assert.Contains("下载文件：第2个，共2个 list1.pkg", server.Shown);
            Assert.Equal("资源下载结束！", server.Shown[server.Shown.Count - 1]);
        }

        [Fact]
        public void AStop_EndsTheWorkAfterTheCurrentFile()
        {
            WriteList("stop1", "stop2");
            ThreadGetInfoFromInternet thread = null;
            Server server = new Server();
            // When the message naming stop2 appears, Exit is called from another thread. This
            // worker then sleeps half a second so the stop lands while stop2 is still being
            // applied. Fetching from the highest number down puts stop2 first.
            server.OnShow = Info =>
            {
                if (Info == "正在更新文件stop2.pkg...")
                {
                    new Thread(() => thread.Exit()).Start();
                    Thread.Sleep(500);
                }
            };
            thread = new ThreadGetInfoFromInternet(server);

            Assert.True(server.Ended.WaitOne(30000));
            // stop2 finished and stop1 never started, so one entry remains listed.
            Assert.True(File.Exists(Package.Dir + "stop2.txt"));
            Assert.False(File.Exists(Package.Dir + "stop1.txt"));
            Assert.Equal("1", m_UserIni.ReadString("SystemInfo", "UpdateFileCount"));
            Assert.Equal("资源下载被中止！", server.Shown[server.Shown.Count - 1]);
        }

        [Fact]
        public void AnEntryWithoutAValidAddress_IsNotDownloaded()
        {
            // This entry has no tab-separated address, yet the count still drops to zero.
            File.WriteAllText(StartupDir + "User.ini", "[SystemInfo]\r\nUpdateFileCount=1\r\nUpdateFile1=no address\r\n");

            Server server = Run();

            Assert.Equal("资源下载结束！", server.Shown[server.Shown.Count - 1]);
            Assert.Equal("0", m_UserIni.ReadString("SystemInfo", "UpdateFileCount"));
        }

        [Fact]
        public void ADownloadThatFails_EndsTheWorkWithItsError_AndKeepsTheEntry()
        {
            File.WriteAllText(StartupDir + "User.ini", "[SystemInfo]\r\nUpdateFileCount=1\r\n");
            // The address names a package that does not exist, so its download fails.
            m_UserIni.WriteString("SystemInfo", "UpdateFile1", Package.Dir + "absent.pkg\t2026-01-01 10:00:00");
            Server server = new Server();

            ThreadProgress thread = new ThreadGetInfoFromInternet(server);
            Assert.True(server.Ended.WaitOne(30000));
            Assert.NotEqual("", thread.ErrorInfo);
            Assert.Equal("1", m_UserIni.ReadString("SystemInfo", "UpdateFileCount"));
        }

        [Fact]
        public void WithoutACount_ShowsThatThereIsNothingToFetch()
        {
            // The count does not parse as a number. The third message shown is the failure notice.
            File.WriteAllText(StartupDir + "User.ini", "[SystemInfo]\r\nUpdateFileCount=none\r\n");

            Assert.Equal("获取更新资源失败，请稍后再试！", Run().Shown[2]);
        }
    }
}
