/*
 * Provides the update steps that replace a file. UpdateOneFile moves an existing target into the
 * backup folder in Do, moves it back in UnDo, and deletes the backup in Submit. UpdateOneCopyFile
 * adds writing the packaged compressed bytes to the Temp folder and unzipping them onto the
 * target. Paths are built by concatenation and checked with PathInFolder. For example, InstallPath
 * C:\App\, DstDir bin\ and FileName a.dll give C:\App\bin\a.dll.
 */
using System;
using System.IO;

namespace GetResource.Update
{
    class UpdateOneFile : UpdateOneBase
    {
        internal UpdateOneFile(byte Type, string BackUpDir, string InstallPath, string DstDir, string FileName)
            : this(Type, BackUpDir, InstallPath)
        {
            m_DstDir = DstDir;
            m_FileName = FileName;
        }

        internal UpdateOneFile(byte Type, string BackUpDir, string InstallPath)
            : base(Type, BackUpDir, InstallPath)
        {
        }

        /// <summary>
        /// When the target is absent, nothing is backed up and CanUndo stays false, so UnDo leaves
        /// the new file in place.
        /// </summary>
        internal override void Do()
        {
            if (File.Exists(DstFileName))
            {
                string backUpFile = PathInFolder(BackUpDir, BackUpDir + m_FileName);
                File.Move(DstFileName, backUpFile);
                CanUndo = true;
            }
        }

        /// <summary>
        /// Errors are swallowed, so a failed restore leaves whatever state the delete and move
        /// reached.
        /// </summary>
        internal override void UnDo()
        {
            if (CanUndo)
            {
                try
                {
                    File.Delete(DstFileName);
                    File.Move(PathInFolder(BackUpDir, BackUpDir + m_FileName), DstFileName);
                }
                catch { }
            }
        }

        /// <summary>
        /// File.Delete does not throw for a missing file, so Submit also works after a Do that made
        /// no backup.
        /// </summary>
        internal override void Submit()
        {
            File.Delete(PathInFolder(BackUpDir, BackUpDir + m_FileName));
        }

        /// <summary>
        /// Throws IOException when FileName resolves outside Folder, comparing full paths
        /// case-insensitively; FileName equal to Folder itself is accepted. The input is returned
        /// unchanged, not the resolved full path.
        /// </summary>
        internal static string PathInFolder(string Folder, string FileName)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(Folder) ? "." : Folder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(FileName);
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase) && full + Path.DirectorySeparatorChar != root)
                throw new IOException("路径超出目录范围：" + FileName);
            return FileName;
        }

        /// <summary>
        /// The field order must match WriteToFile: file name, then target directory.
        /// </summary>
        internal override void ReadFromFile(BinaryReader Br)
        {
            base.ReadFromFile(Br);
            m_FileName = Br.ReadString();
            m_DstDir = Br.ReadString();
        }

        internal override void WriteToFile(BinaryWriter Bw)
        {
            base.WriteToFile(Bw);
            Bw.Write(m_FileName);
            Bw.Write(m_DstDir);
        }

        private string m_FileName;
        private string m_DstDir;

        protected string DstFileName
        {
            get { return PathInFolder(InstallPath, InstallPath + m_DstDir + m_FileName); }
        }
        protected string TempFileName
        {
            get { return PathInFolder(InstallPath + "Temp\\", InstallPath + "Temp\\" + m_FileName); }
        }
    }

    //实现拷贝文件的类
    //类型：类（继承自：UpdateOneFile）
    //功能：实现拷贝文件的功能，其中目标文件也被包含与资源之中。
    class UpdateOneCopyFile : UpdateOneFile
    {
        internal UpdateOneCopyFile(string BackUpDir, string InstallPath, string DstDir, string FileName, byte[] FileContents)
            : base(TypeCopyFile, BackUpDir, InstallPath, DstDir, FileName)
        {
            m_FileContents = FileContents;
        }

        internal UpdateOneCopyFile(string BackUpDir, string InstallPath)
            : base(TypeCopyFile, BackUpDir, InstallPath)
        {
        }

        protected UpdateOneCopyFile(byte Type, string BackUpDir, string InstallPath, string DstDir, string FileName, byte[] FileContents)
            : base(Type, BackUpDir, InstallPath, DstDir, FileName)
        {
            m_FileContents = FileContents;
        }

        protected UpdateOneCopyFile(byte Type, string BackUpDir, string InstallPath)
            : base(Type, BackUpDir, InstallPath)
        {
        }

        /// <summary>
        /// The backup runs first, so the target path is free when the unzip writes it. The temp
        /// file is deleted only if the unzip succeeds.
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
        }

        internal override void ReadFromFile(BinaryReader Br)
        {
            base.ReadFromFile(Br);

            // After the base fields come an Int32 byte count and then that many bytes of
            // compressed content.
            int n = Br.ReadInt32();
            m_FileContents = Br.ReadBytes(n);
        }

        internal override void WriteToFile(BinaryWriter Bw)
        {
            base.WriteToFile(Bw);
            Bw.Write(m_FileContents.Length);
            Bw.Write(m_FileContents, 0, m_FileContents.Length);
        }


        private byte[] m_FileContents;
    }
}
