/*
 * Runs database updates shipped in the package. Do writes the compressed contents to the Temp
 * folder and unzips them to the Backup folder. It then reads the result as an INI script that
 * lists databases, a connection string for each, and numbered SQL statements. UpdateDB holds one
 * static OleDbConnection; for each database in turn it is replaced, opened, used for that
 * database's statements, and closed.
 */
using System;
using System.IO;
using System.Data.OleDb;

namespace GetResource.Update
{
    //实现更新数据库的类
    //类型：类（继承自：UpdateOneBase）
    //功能：解压包含SQL语句的配置文件，并依次在其指定的数据库上执行
    class UpdateOneUpdateDB : UpdateOneBase
    {
        private byte[] m_FileContents;
        private string m_FileName;

        protected string DstFileName
        {
            // The unzipped script stays in Backup under the install folder; only the compressed
            // temp copy is deleted.
            get { return PathInFolder(InstallPath + "Backup\\", InstallPath + "Backup\\" + m_FileName); }
        }
        protected string TempFileName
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
        internal UpdateOneUpdateDB(string BackUpDir, string InstallPath)
            : base(TypeUpdateDB, BackUpDir, InstallPath)
        {
        }

        protected UpdateOneUpdateDB(byte Type, string BackUpDir, string InstallPath)
            : base(Type, BackUpDir, InstallPath)
        {
        }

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

            DoUpdateDB(DstFileName);
        }

        internal override void ReadFromFile(BinaryReader Br)
        {
            base.ReadFromFile(Br);
            m_FileName = Br.ReadString();
            int n = Br.ReadInt32();
            m_FileContents = Br.ReadBytes(n);
        }
        /// <summary>
        /// A null file name is written as empty. After the type byte the layout is name, Int32
        /// length, then bytes, matching ReadFromFile.
        /// </summary>
        internal override void WriteToFile(BinaryWriter Bw)
        {
            base.WriteToFile(Bw);
            Bw.Write(m_FileName ?? "");
            Bw.Write(m_FileContents.Length);
            Bw.Write(m_FileContents, 0, m_FileContents.Length);
        }

        /// <summary>
        /// Script layout: [datacount] holds count=N and dataname0 to dataname(N-1) naming sections,
        /// and each section holds sqlconn, sqlcount=M and datasql0 to datasql(M-1). For example,
        /// count=1, dataname0=main and [main] sqlcount=2 run main's datasql0 and then datasql1. A
        /// count that is not an integer throws from Convert.ToInt32, and the exception leaves Do.
        /// </summary>
        private void DoUpdateDB(string FileName)
        {
            SYRAVIO.DalvoLin.Base.ReadWriteIniFile Ini = new SYRAVIO.DalvoLin.Base.ReadWriteIniFile(FileName);

            int n = Convert.ToInt32(Ini.ReadString("datacount", "count"));
            for (int k = 0; k < n; k++)
            {
                string sDBName = Ini.ReadString("datacount", "dataname" + k.ToString());
                // $TempDir$ in the connection string is replaced with the install path, so a
                // connection string can refer to files by their place in the installation.
                UpdateDB.InitConn( Ini.ReadString(sDBName, "sqlconn").Replace("$TempDir$", InstallPath) );
                UpdateDB.OpenConn();
                int iSql = Convert.ToInt32(Ini.ReadString(sDBName, "sqlcount"));
                for (int i = 0; i < iSql; i++)
                {
                    UpdateDB.ExcuteSql(Ini.ReadString(sDBName, "datasql" + i.ToString()));
                }
                UpdateDB.CloseConn();
            }
        }
    }

    //数据库操作类
    //类型：类
    //功能：实现对指定数据库的连接、查询等操作
    class UpdateDB
    {
        public UpdateDB()
        { 
        }

        /// <summary>
        /// Shared by all the static methods. InitConn must run before OpenConn, ExcuteSql and
        /// CloseConn use it.
        /// </summary>
        private static OleDbConnection conn;

        public static void InitConn(string sqlconn)
        {

            conn = new OleDbConnection(sqlconn);
        }
        /// <summary>
        /// 打开数据库
        /// </summary>
        public static void OpenConn()
        {
            // Opens only when the state text is not OPEN, so a second call on an open connection
            // does nothing.
            if (conn.State.ToString().ToUpper() != "OPEN")
                conn.Open();
        }
        /// <summary>
        /// 关闭数据库
        /// </summary>
        public static void CloseConn()
        {
            if (conn.State.ToString().ToUpper() == "OPEN")
                conn.Close();
        }
        /// <summary>
        /// 执行Sql语句
        /// </summary>
        /// <param name="sql">Sql语句，多个语句请用";"分开!</param>
        public static void ExcuteSql(string sql)
        {
            if (sql != "")
            {
                // Splitting on ';' means a trailing semicolon yields an empty last piece; for
                // example, A;B; gives A, B and an empty string. A ';' inside a string literal also
                // splits. Each piece runs on its own, and a failure is ignored so the remaining
                // pieces still run.
                string[] a = sql.Split(new char[] { ';' });
                OleDbCommand comm = new OleDbCommand();
                comm.Connection = conn;
                for (int i = 0; i < a.Length; i++)
                {
                    comm.CommandText = a[i];
                    try
                    {
                        // The lock serializes execution on the shared static connection across
                        // threads.
                        lock (conn)
                        {
                            comm.ExecuteNonQuery();
                        }
                    }
                    catch
                    { }
                }
            }
        }
    }
}
