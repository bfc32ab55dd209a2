using System;
using System.IO;

namespace GetResource.Update
{
    /// <summary>
    ///  用于压缩包的更新单元类
    /// </summary>
    internal class UpdateOneCopyFile : UpdateOneFile
    {   
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="Type">指定子类型</param>
        /// <param name="BackUpDir">备份文件的路径</param>
        /// <param name="InstallPath">安装目的路径</param>
        /// <param name="DstDir">目的文件目录</param>
        /// <param name="FileName">文件名</param>
        /// <param name="FileContents">压缩包的数据</param>
        internal UpdateOneCopyFile(byte Type ,string BackUpDir, string InstallPath,
            string DstDir, string FileName, byte[] FileContents)
            : base(Type, BackUpDir, InstallPath, DstDir, FileName)
        {
            m_FileContents = FileContents;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="BackUpDir">备份文件的路径</param>
        /// <param name="InstallPath">安装目的路径</param>
        internal UpdateOneCopyFile(string BackUpDir, string InstallPath)
            : base(6, BackUpDir, InstallPath) { }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="Type">指定子类型</param>
        /// <param name="BackUpDir">备份文件的路径</param>
        /// <param name="InstallPath">安装目的路径</param>
        protected UpdateOneCopyFile(byte Type, string BackUpDir, string InstallPath)
            : base(Type, BackUpDir, InstallPath) { }

        byte[] m_FileContents;

        internal override void Do()
        {
            //---父类Do方法是先拷贝原文件的备份---
            base.Do();

            //---然后copy压缩包的数据到目的文件中
            if (File.Exists(DstFileName))
                File.Delete(DstFileName);

            FileStream ZipFs = new FileStream(
                DstFileName, FileMode.OpenOrCreate, FileAccess.Write);

            ZipFs.Write(m_FileContents, 0, m_FileContents.Length);
            ZipFs.Close();            
        }

        internal override void WriteToFile(BinaryWriter Bw)
        {
            base.WriteToFile(Bw);
            
            Bw.Write(m_FileContents.Length);
            Bw.Write(m_FileContents, 0, m_FileContents.Length);
        }
        internal override void ReadFromFile(BinaryReader Br)
        {
            base.ReadFromFile(Br);

            int nFileLen = Br.ReadInt32();
            m_FileContents = Br.ReadBytes(nFileLen);
        }
    }
}
