/*
 * Entry point and base type of the update framework. The static Update method prepares Temp and
 * Backup folders under the install path, creates an UpdateAppFile, records it in the static
 * UpdateNow and runs Excute over the file read with Unicode strings. The caller then calls
 * UpdateSuccess or RollBack, which act on the instance recorded by the latest Update call. So
 * these must follow an Update that got past the path check. InstallPath is static and set only
 * while empty, so later calls reuse the first path.
 */
using System;
using System.Text;
using System.IO;

namespace GetResource.Update
{
    delegate bool dgtShowInfo(string Info);

    /// <summary>
    /// 这个类是MIGnet系统的更新框架基础类，负责更新文件协议和调用更新接口。
    ///更新文件应该按照以下说明制作
    ///文件个数（int）：表示整个更新文件中一共包括多少个更新单元,每个单元占有单独的目录，名称为该单元类型的字符串表示
    ///      （表示停止更新、如果发生错误则回滚时序的是本次更新退出前最近一次已经成功的更新步骤。）
    ///一个更新单元内容如下：
    ///      字符串为本次更新类型，可以为CopyFile,DeleteFile或其他如RegistorUpdate等
    ///      根据更新文件的类型，后面跟接具体内容，一下主要为CopyFile类型文件的更新协议
    ///拷贝文件
    ///    字符串：CopyFile
    ///    字符串：原文件所在路径
    ///    字符串：原文件名
    ///    整数：  原文件长度
    ///    原文件内容：字节数组
    ///    字符串：目标文件所在路径
    ///    字符串：目标文件名
    ///
    ///    附注：回滚过程中的操作：目标文件存在则拷贝出来到备份目录，不存在则做第二标识并删除
    ///
    ///
    ///删除文件
    ///    字符串：DeleteFile
    ///    字符串：将被删除文件所在路径
    ///    字符串：将被删除文件名
    ///
    ///    附注：回滚过程中的操作：将文件name.old copy到目标文件中会覆盖原来的文件search
    ///
    /// </summary>
    internal abstract class UpdateFileBase
    {
        #region 成员变量
        /// <summary>
        /// 用于保存已经完成的更新步骤
        /// </summary>
        static UpdateFileBase UpdateNow;
        /// <summary>
        /// 安装程序的路径
        /// </summary>
        static string InstallPath = null;
        /// <summary>
        /// 更新文件的名称
        /// </summary>
        protected string m_FileName;
        /// <summary>
        /// 用于显示更新信息的委托引用
        /// </summary>
        protected dgtShowInfo m_ShowInfo;
        #endregion

        /// <summary>
        /// 外部程序通过调用该静态函数告诉系统本次更新成功
        /// </summary>
        public static void UpdateSuccess()
        {
            // Requires UpdateNow to be set by an earlier Update.
            UpdateNow.Submit();
        }
        /// <summary>
        /// 保存当前已经成功的更新步骤，以便失败后回滚
        /// </summary>
        /// <param name="update"></param>
        static void Add(UpdateFileBase update)
        {
            UpdateNow = update;
        }
        /// <summary>
        /// 调用回滚当前已经完成的更新步骤
        /// </summary>
        public static void RollBack()
        {
            UpdateNow.Cancel();
        }

        
        /// <summary>
        /// 作为基类，设置共同的构造函数
        /// </summary>
        /// <param name="FileName">更新文件名</param>
        /// <param name="ShowInfo">接收更新过程中的信息的函数</param>
        protected UpdateFileBase(string FileName,dgtShowInfo ShowInfo)
        {
            m_ShowInfo = ShowInfo;
            m_FileName = FileName;
        }
        /// <summary>
        /// 准备路径
        /// </summary>
        /// <param name="ApplicationPath"></param>
        /// <param name="ShowInfo"></param>
        private static void PreparePath(string ApplicationPath, dgtShowInfo ShowInfo)
        {
            //---判断InstallPath为空时为程序指定安装目录---
            if (InstallPath == null || InstallPath.Length == 0)
            {
                try
                {
                    InstallPath = ApplicationPath;              //获取默认安装路径
                    // E.g. "D:\App" becomes "D:\App\", and the folders become "D:\App\Temp" and
                    // "D:\App\Backup".
                    if (InstallPath.Length > 0 && InstallPath[InstallPath.Length - 1] != '\\')
                        InstallPath += '\\';
                    if (!Directory.Exists(InstallPath + "Temp"))    //准备文件目录
                        Directory.CreateDirectory(InstallPath + "Temp");
                    if (!Directory.Exists(InstallPath + "Backup"))
                        Directory.CreateDirectory(InstallPath + "Backup");
                }
                catch
                {
                    ShowInfo("系统配置错误！");
                }
            }

        }

        /// <summary>
        /// 这是外部调用的执行更新文件的公用静态方法
        /// </summary>
        /// <param name="ApplicationPath">应用程序路径</param>
        /// <param name="FileName">更新文件名</param>
        /// <param name="ShowInfo">用于显示更新信息的委托引用</param>
        /// <returns>成功失败的标志</returns>
        public static bool Update(string ApplicationPath,  string FileName,dgtShowInfo ShowInfo)
        {
            UpdateFileBase update = null;
            PreparePath(ApplicationPath, ShowInfo);          //准备更新文件的路径


            // Reached only when ApplicationPath itself was empty.
            if( InstallPath == null || InstallPath.Length == 0 )
            {
                ShowInfo("系统配置错误！");
                return false;
            }

            // BinaryReader.ReadString then expects length-prefixed UTF-16 strings, matching how
            // the units read their names and paths.
            Encoding WriteEncode = Encoding.Unicode;

            update = new UpdateAppFile(FileName, ShowInfo, InstallPath);

            if (update != null)
            {
                // Recorded before Excute runs, so RollBack can undo a partly applied update.
                Add(update);

                FileStream BasicStream = null;
                try
                {
                    BasicStream = new FileStream(FileName,
                        FileMode.Open,  FileAccess.Read);

                    BinaryReader FileIn = new BinaryReader(
                        BasicStream, WriteEncode);

                    // On false, the finally block still closes the stream.
                    if (!update.Excute(FileIn))
                        return false;

                    FileIn.Close();
                    BasicStream.Close();

                }
                catch (Exception e)
                {
                    // Any exception from opening or applying is traced and reported as false.
                    // Units already applied stay in place until RollBack.
                    System.Diagnostics.Trace.WriteLine(e.ToString());
                    return false;
                }
                finally
                {
                    if (BasicStream != null)
                        BasicStream.Close();
                }
            }
            return true;
        }

        #region 类外虚方法，必须子类实现和允许子类重载的方法
        /// <summary>
        /// 提交该次更新号，在回滚时不会再使该文件更新回滚
        /// </summary>
        public virtual void Submit()
        {
            // Deletes the downloaded update file if it is still there.
            if (File.Exists(m_FileName))
                File.Delete(m_FileName);
        }
        /// <summary>
        /// 必须子类实现的方法。如果更新不成功，则调用该方法回滚回去
        /// </summary>
        public abstract void Cancel();
        /// <summary>
        /// 根据相应的更新文件执行相应的更新动作
        /// </summary>
        /// <param name="Br"></param>
        /// <returns></returns>
        public abstract bool Excute(BinaryReader Br);
        #endregion
    }
}
