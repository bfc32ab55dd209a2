/*
 * Program entry point that shows a download progress window and then decides whether to start the
 * main executable. The constructor first loads three images from the "image" folder under the
 * startup directory, then builds the form, because the form's constructor reads those images back
 * through IFormThread. Run creates the worker, giving it the form, and blocks in the message loop
 * until the form closes. Afterwards it reads the worker's error text to choose between launching
 * directly and asking first.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace GetResource
{
    public class AppGetResource:IFormThread
    {
        string m_ApplicationPath ;

        Image[] m_Images;

        FormThread m_FormThread;
        ThreadProgress m_Thread = null;
        public AppGetResource()
        {
            // Adds a trailing backslash so later concatenations form valid paths, e.g. "C:\App"
            // becomes "C:\App\" and then "C:\App\image\down.gif".
            m_ApplicationPath = Application.StartupPath ;
            // 用户的程序安装了在盘符根目录的情况？也许不可能
            if (m_ApplicationPath.Length > 0 && m_ApplicationPath[m_ApplicationPath.Length - 1] != '\\')
                m_ApplicationPath += "\\";
            // 加载窗体几个图片信息
            m_Images = new Image[3];
            // Slot 0 is the form background, slot 1 the normal stop button and slot 2 the stop
            // button under the mouse. Image.FromFile throws if a file is missing, so construction
            // fails.
            m_Images[0] = Image.FromFile(System.IO.Path.GetFullPath(m_ApplicationPath+ "image\\down.gif"));
            m_Images[1] = Image.FromFile(System.IO.Path.GetFullPath(m_ApplicationPath+ "image\\Stop1.bmp"));
            m_Images[2] = Image.FromFile(System.IO.Path.GetFullPath(m_ApplicationPath+ "image\\Stop2.bmp"));

            // Must come after the images are loaded.
            m_FormThread = new FormThread(this);
        }
        [STAThread]
        static void Main()
        {
            AppGetResource AppResource = new AppGetResource();
            AppResource.Run();
            
        }
        public void Run()
        {
            m_Thread = new ThreadGetInfoFromInternet(m_FormThread);
            // Blocks until the form closes, either by the user or through the worker's status
            // call.
            Application.Run(m_FormThread);
            string sMess = m_Thread.ErrorInfo;
            // A null or empty error starts the executable without asking. Any other error is shown
            // with a failure note, and the executable starts only on Yes.
            if (string.IsNullOrEmpty(sMess) || MessageBox.Show((sMess.Length ==0 ? "下载程序被中止，" : sMess) + "下载失败！是否启动MIGnet主程序？", "系统提示",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                string PathName = m_ApplicationPath + "DalvoLin.exe";
                if (System.IO.File.Exists(PathName))
                {
                    System.Diagnostics.Process.Start(PathName);
                }
                else
                    MessageBox.Show("系统错误：没有找到程序文件"+PathName+"！", "系统错误",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);

            }
        }
        #region IFormThread 成员

        string IFormThread.Caption
        {
            get { return "下载更新程序"; }
        }

        Image IFormThread.StopPicture1
        {
            get { return m_Images[1]; }
        }

        Image IFormThread.StopPicture2
        {
            get { return m_Images[2]; }
        }

        Image IFormThread.BackImage
        {
            get { return m_Images[0]; }
        }

        bool IFormThread.IsWorking
        {
            // False until Run has created the worker, so the form never calls Stop before then.
            get { return m_Thread != null && m_Thread.IsWorking; }
        }

        bool IFormThread.Stop()
        {
            // Only reached from the form while IsWorking is true, which implies m_Thread is set.
            m_Thread.Exit();
            return true;
        }

        string IFormThread.StopClickedHint
        {
            get { return "停止后将不能下载资源并退出下载程序，是否停止？"; }
        }

        string IFormThread.CloseWindowHint
        {
            get { return "正在下载资源，是否停止下载并退出？"; }
        }

        #endregion
    }
}
