/*
 * Copy-file unit for a COM component. The component is unregistered with regsvr32 before the copy
 * and registered again afterwards, in both Do and UnDo. The base class performs the actual copy or
 * restore in between. regsvr32 is located through GetSystemDirectory and run hidden, and each call
 * waits for it to finish.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;

namespace GetResource.Update
{
    /// <summary>
    /// 该类为更新该应用程序的依赖的非dotnet编写的组件dll的更新单元
    /// 由于该类的更新的目标dll被使用，在覆盖之前需要调用服务器接口把该dll注销
    /// 在覆盖之后需要调用服务器接口重新注册该dll
    /// </summary>
    internal class UpdateOneComFile:UpdateOneCopyFile
    {
        [DllImport("kernel32")]
        public static extern void GetSystemDirectory(StringBuilder WinDir, int count);

        internal UpdateOneComFile(string BackUpDir,  string InstallPath,
            string DstDir, string FileName, byte[] FileContents)
            : base(TypeUpdateCom,BackUpDir,InstallPath, DstDir, FileName, FileContents)
        {}
        internal UpdateOneComFile(string BackUpDir, string InstallPath)
            : base(TypeUpdateCom, BackUpDir, InstallPath) { }
        //这个比较特别，重载了Do方法，在拷贝原文件之前做备份，然后卸载，拷贝后注册。

        internal override void Do()
        {
            // Set before unregistering, so the unit counts as undoable even if a later step
            // throws.
            CanUndo = true;
            UnRegistCom(DstFileName);
            base.Do();                            
            // Registration runs on the newly copied file.
            RegistCom(DstFileName);
        }

        internal override void UnDo()
        {
            UnRegistCom(DstFileName);
            base.UnDo();
            RegistCom(DstFileName);
        }
        
        private void RegistCom(string FileName)
        {
            // 128 is passed both as the buffer capacity and as the count given to
            // GetSystemDirectory.
            StringBuilder Path = new StringBuilder(128);
            GetSystemDirectory(Path, 128);
            System.Diagnostics.Process Cmd = new System.Diagnostics.Process();
            Cmd.StartInfo.FileName = Path.ToString() + "\\regsvr32.exe";
            // Runs in the component's own folder and passes only the bare file name, e.g.
            // "C:\App\x.ocx" gives working directory "C:\App\" and arguments "/i "x.ocx" /s".
            Cmd.StartInfo.WorkingDirectory = System.IO.Path.GetFullPath(FileName.Substring(0, FileName.LastIndexOf("\\") + 1));   //切换到ocx所在路径　
            Cmd.StartInfo.Arguments = "/i \"" + FileName.Substring(FileName.LastIndexOf("\\") + 1) + "\" /s";   //这是注册
            Cmd.StartInfo.UseShellExecute = false;
            // Output is redirected but never read.
            Cmd.StartInfo.RedirectStandardOutput = true;
            Cmd.StartInfo.RedirectStandardError = true;

            Cmd.StartInfo.CreateNoWindow = true;
            Cmd.Start();
            // Blocks until regsvr32 exits. The exit code is not checked.
            Cmd.WaitForExit();
            Cmd.Close();

        }
        private void UnRegistCom(string FileName)
        {

            StringBuilder Path = new StringBuilder(128);
            GetSystemDirectory(Path, 128);
            System.Diagnostics.Process Cmd = new System.Diagnostics.Process();
            Cmd.StartInfo.FileName = Path.ToString() + "\\regsvr32.exe";
            Cmd.StartInfo.WorkingDirectory = System.IO.Path.GetFullPath(FileName.Substring(0, FileName.LastIndexOf("\\") + 1));   //切换到ocx所在路径　
            // "/u" unregisters and "/s" suppresses regsvr32's message boxes.
            Cmd.StartInfo.Arguments = "/u \"" + FileName.Substring(FileName.LastIndexOf("\\") + 1) + "\" /s";   //这是注销
            Cmd.StartInfo.UseShellExecute = false;
            Cmd.StartInfo.RedirectStandardOutput = true;
            Cmd.StartInfo.RedirectStandardError = true;

            Cmd.StartInfo.CreateNoWindow = true;
            Cmd.Start();
            Cmd.WaitForExit();
            Cmd.Close();

        }

    }
}
