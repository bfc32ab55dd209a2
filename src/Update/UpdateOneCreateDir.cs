/*
 * Creates one directory under the install folder as an update step. The step can be undone only
 * when this step itself created the directory. Its record holds the directory name followed by a
 * parent path relative to the install folder.
 */
using System;
using System.IO;

namespace GetResource.Update
{
    //实现创建目录的类
    //类型：类（继承自：UpdateOneBase）
    class UpdateOneCreateDir : UpdateOneBase
    {
        private string m_DirName;
        private string m_DstDir;

        internal UpdateOneCreateDir(string BackUpDir, string InstallPath, string DirName)
            : base(TypeCreateDir, BackUpDir, InstallPath)
        {
            m_DirName = DirName;
        }

        internal UpdateOneCreateDir(string BackUpDir, string InstallPath)
            : base(TypeCreateDir, BackUpDir, InstallPath)
        {
        }
        protected string DstDir
        {
            // InstallPath, m_DstDir and m_DirName are joined by plain concatenation, so
            // InstallPath needs a trailing separator; a null m_DstDir adds nothing. The result
            // must stay inside InstallPath, or PathInFolder throws.
            get { return PathInFolder(InstallPath, InstallPath + m_DstDir + m_DirName);}
        }

        internal override void Do()
        {
            string dir = DstDir;
            // Undo is allowed only if the directory did not exist before, so UnDo never removes a
            // directory that was already there.
            CanUndo = !Directory.Exists(dir);
            
            System.IO.Directory.CreateDirectory(dir);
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

        /// <summary>
        /// Directory.Delete without recursion throws if the directory is not empty.
        /// </summary>
        internal override void UnDo()
        {
            if (CanUndo)
                System.IO.Directory.Delete(DstDir);
        }

        internal override void Submit()
        {
        }

        internal override void ReadFromFile(System.IO.BinaryReader Br)
        {
            base.ReadFromFile(Br);
            m_DirName = Br.ReadString();
            m_DstDir = Br.ReadString();
        }

        internal override void WriteToFile(System.IO.BinaryWriter Bw)
        {
            base.WriteToFile(Bw);
            Bw.Write(m_DirName);
            // A null m_DstDir is written as an empty string, so ReadFromFile can always read the
            // field back.
            Bw.Write(m_DstDir ?? "");
        }
    }
}
