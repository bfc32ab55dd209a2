/*
 * Concrete update file that applies a sequence of update units read from a binary stream. Excute
 * reads a count and then, for each unit, creates it by type, reads its data, reports progress and
 * runs Do. Each unit is kept in m_Update, so Cancel can undo the units and Submit can commit them,
 * both in reverse order. The array is allocated at full length up front, so an early stop leaves
 * null slots, which both methods skip.
 */
using System.IO;

namespace GetResource.Update
{
    /// <summary>
    /// 这个类就是一个典型的MIGnet更新文件对象类
    /// </summary>
    internal class UpdateAppFile:UpdateFileBase
    {
        /// <summary>
        /// 构造函数，完成初始化工作
        /// </summary>
        /// <param name="FileName">更新文件名</param>
        /// <param name="ShowInfo">接收更新过程中的信息的函数</param>
        /// <param name="InstallPath">安装目录</param>
        public UpdateAppFile(string FileName, dgtShowInfo ShowInfo,string InstallPath):base(FileName,ShowInfo) 
        {
            m_InstallPath = InstallPath;
        }

        #region 成员变量
        string m_InstallPath;
        UpdateOneBase[] m_Update = null;
        #endregion

        #region 属性
        /// <summary>
        /// 临时文件总目录
        /// </summary>
        private string TempPath
        {
            get { return m_InstallPath + "Temp\\"; }
        }

        #endregion

        #region 重载基类方法
        public override void Cancel()
        {
            // Reverse order undoes later units first. This includes the unit whose Do threw,
            // because it was stored before Do ran.
            if (m_Update != null)
            for (int i = m_Update.Length - 1; i > -1; i--)
                if (m_Update[i] != null)
                    m_Update[i].UnDo();
        }

        public override void Submit()
        {
            if (m_Update != null)
            for (int i = m_Update.Length - 1; i > -1; i--)
                if (m_Update[i] != null)
                    m_Update[i].Submit();
            // The units are committed before the base deletes the update file.
            base.Submit();
        }

        /// <summary>
        /// 更新执行方法
        /// </summary>
        /// <param name="Br"></param>
        /// <returns></returns>
        public override bool Excute(BinaryReader Br)
        {
            int nLen = Br.ReadInt32();
            m_Update = new UpdateOneBase[nLen];

            for (int i = 0; i < m_Update.Length; i++)
            {
                // 实现上的条件判断，由用户输出表达自己的操作逻辑
                if (!m_ShowInfo("读取更新文件..." + i))
                    return false;
                // 读入更新单元的类型和备份目录
                m_Update[i] = UpdateOneBase.ReadFile(Br, m_InstallPath + "Backup\\", m_InstallPath);
                // 读入更新单元的其他信息
                m_Update[i].ReadFromFile(Br);

                if (!m_ShowInfo(m_Update[i].FileInfo))
                    return false;

                // 按照该更新单元的方法更新
                m_Update[i].Do();
            }
            // Closed here only on success. On early return, the caller's finally closes the
            // underlying stream.
            Br.Close();
            return true;
        }

        #endregion
    }
}
