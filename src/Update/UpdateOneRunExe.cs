/*
 * Update unit that starts an executable from the install folder and waits for it to exit. After
 * the base data, it is serialized as the executable name.
 */
using System.Diagnostics;
using System.Threading;
using System.IO;

namespace GetResource.Update
{
    /// <summary>
    /// 该类为运行指定的exe的更新单元
    /// </summary>
    internal class UpdateOneRunExe : UpdateOneBase
    {
        string m_ExeName;
        internal UpdateOneRunExe(string BackUpDir, 
            string InstallPath, string ExeName)
            : base(TypeRunExe, BackUpDir, InstallPath) 
        {
            m_ExeName = ExeName;
        }
        internal UpdateOneRunExe(string BackUpDir, string InstallPath)
            : base(TypeRunExe, BackUpDir, InstallPath) { }

        internal override void Do()
        {
            // Process.Start can return null, which the loop treats as already finished. Otherwise
            // it polls every 100 ms until the process exits.
            Process pro = Process.Start(InstallPath + m_ExeName);
            while (pro != null && !pro.HasExited)
                Thread.Sleep(100);
        }
        internal override void ReadFromFile(BinaryReader Br)
        {
            base.ReadFromFile(Br);

            m_ExeName = Br.ReadString();
        }
        internal override void WriteToFile(BinaryWriter Bw)
        {
            base.WriteToFile(Bw);
            
            Bw.Write(m_ExeName);
        }
    }
}
