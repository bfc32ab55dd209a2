/*
 * Update unit with type code 7 that carries a zipped XML file. Do lets the base back up the
 * original, writes the zip bytes to Temp, unzips them into the Backup folder, deletes the zip, and
 * then applies each child of the document's last node through ModifyBase. After the base data, the
 * serialized form is a name string, an Int32 length and that many bytes, and WriteToFile writes
 * them in the same order ReadFromFile reads them.
 */
using System;
using System.IO;
using System.Xml;

namespace GetResource.Update
{
    /// <summary>
    /// 用于压缩包的更新单元类
    /// </summary>
    internal class UpdateOneModify : UpdateOneBase
    {   
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="BackUpDir">备份文件的路径</param>
        /// <param name="InstallPath">安装目的路径</param>
        internal UpdateOneModify(string BackUpDir, string InstallPath)
            : base(7, BackUpDir, InstallPath){}
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="Type">指定的子类型</param>
        /// <param name="BackUpDir">备份文件的路径</param>
        /// <param name="InstallPath">安装目的路径</param>
        protected UpdateOneModify(byte Type, string BackUpDir, string InstallPath)
            : base(Type, BackUpDir, InstallPath) { }

        #region 成员变量
        private byte[] m_FileContents;
        private string m_FileName;
        #endregion

        #region 属性
        protected string DstFileName
        {
            // The unzipped XML goes under InstallPath + "Backup\\", not into the install folder
            // itself.
            get { return UpdateOneFile.PathInFolder(InstallPath + "Backup\\", InstallPath + "Backup\\" + m_FileName); }
        }
        protected string TempFileName
        {
            get { return UpdateOneFile.PathInFolder(InstallPath + "Temp\\", InstallPath + "Temp\\" + m_FileName); }
        }
        #endregion

        internal override void Do()
        {
            //---父类Do方法是先拷贝原文件的备份---
            base.Do();


            //---从更新文件输出压缩包---
            FileStream ZipFs = new FileStream(
                TempFileName, FileMode.OpenOrCreate, FileAccess.Write);
            // OpenOrCreate does not truncate, and the temp file is deleted right after unzipping.
            ZipFs.Write(m_FileContents, 0, m_FileContents.Length);
            ZipFs.Close();

            //---解压原文件到原地---
            ZipUnzipFile.UnzipFile(TempFileName, DstFileName);
            File.Delete(TempFileName);

            //---然后按修改文件执行修改---
            DoModify(DstFileName);
        }
        internal override void ReadFromFile(BinaryReader Br)
        {
            base.ReadFromFile(Br);

            m_FileName = Br.ReadString();

            int nFileLen = Br.ReadInt32();
            // Reads exactly the declared length.
            m_FileContents = Br.ReadBytes(nFileLen);
        }
        internal override void WriteToFile(BinaryWriter Bw)
        {
            base.WriteToFile(Bw);

            Bw.Write(m_FileName);
            Bw.Write(m_FileContents.Length);
            Bw.Write(m_FileContents, 0, m_FileContents.Length);
        }

        private void DoModify(string FileName)
        {

            XmlDocument XmlDoc = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while loading.
            XmlDoc.XmlResolver = null;
            XmlDoc.Load(FileName);
            // LastChild of the document is normally the root element, and each of its children
            // describes one modification.
            for (int i = 0; i < XmlDoc.LastChild.ChildNodes.Count; i++)
            {
                ModifyFile.ModifyBase modify = ModifyFile.ModifyBase.initModify(XmlDoc.LastChild.ChildNodes[i], InstallPath);
                // Nodes for which initModify returns null are skipped.
                if (modify != null)
                    modify.Modify();
            }
        }
    }
}
