/*
 * Handles update steps whose file is staged rather than installed in place. Do unpacks the
 * packaged content into the Temp folder instead of its target directory, then appends
 * name$directory to SystemInfo/NewUpdateFile in User.ini. Nothing is backed up, so CanUndo stays
 * false.
 */
using System;
using SYRAVIO.DalvoLin.Base;
using System.IO;
using System.Windows.Forms;

namespace GetResource.Update
{
    class UpdateOneSelf : UpdateOneBase
    {
        internal UpdateOneSelf(string BackUpDir, string InstallPath)
            : base(TypeSelf, BackUpDir, InstallPath)
        {
        }

        /// <summary>
        /// base.Do is the empty base method. The list is comma-separated: if it holds a.exe$bin\
        /// and this step has b.dll with an empty directory, it becomes a.exe$bin\,b.dll$.
        /// </summary>
        internal override void Do()
        {
            base.Do();
            //写入临时文件
            FileStream fs = new FileStream(TempFileName, FileMode.OpenOrCreate, FileAccess.Write);
            fs.Write(m_FileContents, 0, m_FileContents.Length);
            fs.Close();
            //解压文件名
            ZipUnzipFile.UnzipFile(TempFileName, DstFileName);
            System.IO.File.Delete(TempFileName);

            ReadWriteIniFile rw = new ReadWriteIniFile(InstallPath + "User.ini");
            string updateFiles = rw.ReadString("SystemInfo", "NewUpdateFile");
            if (updateFiles == "")
                rw.WriteString("SystemInfo", "NewUpdateFile", m_FileName + "$" + m_DstDir);
            else
                rw.WriteString("SystemInfo", "NewUpdateFile", updateFiles+ "," +m_FileName + "$" + m_DstDir);
        }

        internal override void ReadFromFile(BinaryReader Br)
        {
            // The record after the type byte holds the file name, the target directory, an Int32
            // length, and then the compressed bytes.
            base.ReadFromFile(Br);

            m_FileName = Br.ReadString();
            m_DstDir = Br.ReadString();                       
            int n = Br.ReadInt32();
            m_FileContents = Br.ReadBytes(n);
        }

        private string m_FileName;
        private string m_DstDir;
        private byte[] m_FileContents;

        /// <summary>
        /// The temp prefix keeps the compressed copy apart from the unzipped file, which has the
        /// plain name in the same folder.
        /// </summary>
        protected string TempFileName
        {
            get { return PathInFolder(InstallPath + "Temp\\", InstallPath + "Temp\\temp" + m_FileName); }
        }
        protected string DstFileName
        {
            get { return PathInFolder(InstallPath + "Temp\\", InstallPath + "Temp\\" + m_FileName); }
        }

        private static string PathInFolder(string Folder, string FileName)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(Folder) ? "." : Folder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(FileName);
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase) && full + Path.DirectorySeparatorChar != root)
                throw new IOException("路径超出目录范围：" + FileName);
            return FileName;
        }
    }
}
