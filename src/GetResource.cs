/*
 * Downloads queued resource files on a background thread, applies them, and reports progress
 * through an IThreadServer. ThreadProgress owns the thread and a status flag that Work polls
 * through IsStop, and derived classes supply Work. ThreadGetInfoFromInternet starts itself in its
 * constructor and reads a queue of pending files from User.ini in the startup folder. It downloads
 * each file into a Temp folder and applies it with UpdateFile.Update. After each file it shrinks
 * the queue in the ini, so an interrupted pass resumes with only the files that were not done.
 */
using System;
using System.Net;
using System.IO;
using System.Windows.Forms;
using SYRAVIO.DalvoLin.Base;
using System.Threading;

namespace GetResource
{
    #region 线程类
    /// <summary>
    /// 实现了线程基本过程的类，需要从这个类继承来的类，请实现它的抽象函数工作，这个函数中的过程将被带入一个线程中
    /// 继承了该类之后，可以通过调用Start启动线程，Stop关闭线程（Stop只是给线程调度一个终止信号，而不直接强制线程终止，
    /// 稍等一会可以询问IsWorking属性知道线程是否已经真正终止
    /// </summary>
    public abstract class ThreadProgress
    {
        /// <summary>
        /// Status values: 0 means idle, 1 means Work is running, and 2 means a stop was requested.
        /// The worker thread and Exit both write it, and IsStop and IsWorking read it.
        /// </summary>
        private int m_nStatus = 0;
        private string m_Name;
        private System.Threading.Thread m_threadWork = null;
        private IThreadServer m_IServer;
        protected string m_ErrorInfo;

        public ThreadProgress(IThreadServer IServer, string Name)
        {
            m_IServer = IServer;
            m_Name = Name;
            m_ErrorInfo = "";
        }

        public string ErrorInfo
        {
            get { return m_ErrorInfo; }
        }

        /// <summary>
        /// The server is told 1 before the thread exists. m_nStatus becomes 1 only when the new
        /// thread enters WorkThread, not here.
        /// </summary>
        public virtual void Start()
        {
            m_IServer.ThreadStatusChange(1);
            m_threadWork = new Thread(new ThreadStart(WorkThread));
            m_threadWork.Name = m_Name;
            m_threadWork.Start();
        }
        protected virtual void RollBack()
        {
        }
        /// <summary>
        /// Sets the stop signal and runs RollBack. It then polls up to 20 times at 100 ms, about 2
        /// seconds in all, for Work to return. Only if Work is still running is the thread aborted
        /// and the status forced back to idle.
        /// </summary>
        public virtual void Exit()
        {
            m_nStatus = 2;
            RollBack();
            for (int i = 0; i < 20 && IsWorking; i++)
            {
                Thread.Sleep(100);
            }
            if (IsWorking)
            {
                m_threadWork.Abort();
                m_nStatus = 0;
            }
        }

        protected bool IsStop
        {
            get { return m_nStatus == 2; }
        }

        public bool IsWorking
        {
            get { return m_nStatus != 0; }
        }

        /// <summary>
        /// Thread entry point. Once Work returns, a stop request (2) set by Exit is replaced by 0,
        /// and the server is told 2.
        /// </summary>
        private void WorkThread()
        {
            m_nStatus = 1;
            Work();
            m_nStatus = 0;
            m_IServer.ThreadStatusChange(2);
        }
        protected bool ShowProgress(string Info)
        {
            if (!m_IServer.ShowProgress(Info))
            {
                return false;
            }
            return true;
        }
        protected abstract void Work();
    }
    #endregion
    #region 实现从互联网上下载资源
    public class ThreadGetInfoFromInternet : ThreadProgress
    {
        public ThreadGetInfoFromInternet(IThreadServer IServer)
            : base(IServer, "GetInfoFromInternet")
        {
            // The worker thread starts during construction, so the object is already running when
            // the caller gets it.
            Start();
        }
        private ReadWriteIniFile SettingFile;
        private string m_LocalFilePath = "";

        /// <summary>
        /// Init must run before GetUpdateFileCount because Init creates SettingFile. Entries are
        /// taken from UpdateFile{Count} down to UpdateFile1, while the displayed ordinal counts up:
        /// with Count 3, i=3 is shown as file 1 of 3 and i=1 as file 3 of 3.
        /// </summary>
        protected override void Work()
        {
            ShowProgress("系统初始化...");
            Thread.Sleep(2000);
            Init();
            ShowProgress("获得下载资源列表...");

            int Count = GetUpdateFileCount();
            if (Count > 0)
            {
                WebClient Client = new WebClient();
                // IsStop is checked before each file, so a stop request lets the current file
                // finish downloading and updating first.
                for (int i = Count; i > 0 && !IsStop; i--)
                {
                    UpdateFile file = new UpdateFile(GetUpdateFileInfo(i),m_LocalFilePath);
                    ShowProgress("下载文件：第" + (Count - i + 1).ToString() + "个，共" + Count + "个 " + file.FileName);
                    try
                    {
                        file.Download(Client);
                    }
                    catch (WebException e)
                    {
                        // A WebException stores its message in ErrorInfo and ends the loop before
                        // that file is updated or removed from the queue. Other exceptions leave
                        // Work.
                        m_ErrorInfo = e.Message;
                        break;
                    }

                    //更新完毕，开始更新本地文件
                    ShowProgress("正在更新文件" + file.FileName + "...");
                    file.Update(Application.StartupPath + "\\",new  GetResource.Update.dgtShowInfo(ShowProgress));
                    // Runs only after the file was updated, so a failure before this point keeps
                    // entry i queued for the next run.
                    UpdateSuccess(i,file.ResourceTime);
                }
                if (!IsStop)
                    ShowProgress("资源下载结束！");
                else
                    ShowProgress("资源下载被中止！");
            }

            else
                ShowProgress("获取更新资源失败，请稍后再试！");
        }

        /// <summary>
        /// Removes the last queue entry. With i = 3, UpdateFileCount becomes 2 and UpdateFile3 is
        /// blanked, so the next run starts at UpdateFile2. ResourceTime is stored as the file's
        /// time plus one second, and DateTime.Parse throws if the text is not a date.
        /// </summary>
        private void UpdateSuccess(int i,string ResourceTime)
        {
            SettingFile.WriteString("SystemInfo", "UpdateFileCount", (i - 1).ToString());
            SettingFile.WriteString("SystemInfo", "UpdateFile" + i.ToString(), "");

            SettingFile.WriteString("SystemInfo", "ResourceTime", DateTime.Parse(ResourceTime).AddSeconds(1).ToString());
        }
        /// <summary>
        /// Builds the download folder as the startup path with one trailing backslash plus Temp\.
        /// For example, C:\App becomes C:\App\Temp\. The folder is created when missing.
        /// </summary>
        private void Init()
        {
            SettingFile = new ReadWriteIniFile(Application.StartupPath + "\\User.ini");

            m_LocalFilePath = Application.StartupPath;
            if (m_LocalFilePath[m_LocalFilePath.Length - 1] != '\\')
                m_LocalFilePath += '\\';
            m_LocalFilePath += "Temp\\";

            if (!Directory.Exists(m_LocalFilePath))
                Directory.CreateDirectory(m_LocalFilePath);
        }

        /// <summary>
        /// Returns the text after the last backslash, or after the last slash when there is no
        /// backslash; for example, a/b/c.zip gives c.zip. Returns null when neither separator
        /// occurs.
        /// </summary>
        private string GetFileName(string WebFileName)
        {
            int pos = WebFileName.LastIndexOf("\\");
            if (pos < 0)
                pos = WebFileName.LastIndexOf("/");

            if (pos < 0)
                return null;

            return WebFileName.Substring(pos + 1, WebFileName.Length - pos - 1);
        }

        /// <summary>
        /// A count that is not an integer throws and is mapped to 0, which Work reports as failing
        /// to get resources.
        /// </summary>
        private int GetUpdateFileCount()
        {
            try
            {
                string Count = SettingFile.ReadString("SystemInfo", "UpdateFileCount");
                return Convert.ToInt32(Count);
            }
            catch
            {
                return 0;
            }
        }

        private string GetUpdateFileInfo(int Index)
        {
            return SettingFile.ReadString("SystemInfo", "UpdateFile" + Index.ToString());
        }

        private string SN
        {
            get { return SettingFile.ReadString("SystemInfo", "SN"); }
        }

        private string ProxySetting
        {
            get { return SettingFile.ReadString("UserSetting", "Proxy"); }
        }

        /// <summary>
        /// Returns -1 when the value cannot be parsed as an integer.
        /// </summary>
        private int ApplicationID
        {
            get
            {
                int id;
                if (int.TryParse(SettingFile.ReadString("SystemInfo", "ApplicationID"), out id))
                    return id;
                return -1;
            }
        }

        private string ResourceTime
        {
            get { return SettingFile.ReadString("UserSetting", "ResourceTime"); }
        }
    }
    #endregion
}
