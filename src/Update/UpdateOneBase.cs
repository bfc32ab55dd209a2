/*
 * Defines the single-step update operations read from a binary update package and then applied.
 * Each record starts with a type byte. ReadFile consumes that byte and returns an empty object of
 * the matching class, whose ReadFromFile reads the rest. WriteToFile writes the byte first, so
 * writing and reading stay in step. A step is applied with Do and then either undone with UnDo or
 * made final with Submit, and CanUndo records whether Do left something to restore. The registry
 * classes here work on keys under HKEY_LOCAL_MACHINE\Software.
 */
using System;
using System.IO;
using Microsoft.Win32;
using SYRAVIO.DalvoLin.Base;
using System.Data.OleDb;
using System.Data;
using GetResource.Update.ModifyFile;

//单个更新操作类
//类封装了对更新资源中的单个文件的更新操作.

namespace GetResource.Update
{
    //单个更新操作的基类
    class UpdateOneBase
    {
        #region 定义操作类型常量
        /// <summary>
        /// These byte values are the type codes stored in packages, so changing one changes how
        /// existing packages are read.
        /// </summary>
        public const byte TypeCopyFile = 0;
        public const byte TypeDeleteFile = 1;
        public const byte TypeUpdateCom = 2;
        public const byte TypeCreateDir = 3;
        public const byte TypeRunExe = 4;
        public const byte TypeUpdateReg = 5;
        public const byte TypeDeleteReg = 6;
        public const byte TypeUpdateDB = 7;
        public const byte TypeModify = 8;
        public const byte TypeSelf = 9;
        #endregion
        private string m_BackUpDir;
        private string m_InstallPath;
        private byte m_Type;

        //带参数的构造函数
        protected UpdateOneBase(byte Type, string BackUpDir, string InstallPath)
            : this(Type)
        {
            m_BackUpDir = BackUpDir;
            m_InstallPath = InstallPath;
        }

        private bool m_bCanUndo = false;
        //带参数的构造函数
        //不带备份目录和安装目录
        protected UpdateOneBase(byte Type)
        {
            m_Type = Type;
        }

        //根据数据流（包含了更新信息）生成具体更新类
        public static UpdateOneBase ReadFile(BinaryReader Br, string BackUpDir, string InstallPath)
        {
            byte type;
            try
            {
                type = Br.ReadByte();
            }
            catch
            {
                return null;
            }

            switch (type)
            {
                case TypeCopyFile:
                    return new UpdateOneCopyFile(BackUpDir, InstallPath);
                case TypeDeleteFile:
                    return new UpdateOneDeleteFile(BackUpDir, InstallPath);
                case TypeUpdateCom:
                    return new UpdateOneComFile(BackUpDir, InstallPath);
                case TypeCreateDir:
                    return new UpdateOneCreateDir(BackUpDir, InstallPath);
                case TypeRunExe:
                    return new UpdateOneRunExe(BackUpDir, InstallPath);
                case TypeUpdateReg:
                    return new UpdateOneUpdateRegistor(BackUpDir, InstallPath);
                case TypeDeleteReg:
                    return new UpdateOneDeleteRegistor(BackUpDir, InstallPath);
                case TypeUpdateDB:
                    return new UpdateOneUpdateDB(BackUpDir, InstallPath);
                case TypeModify:
                    return new UpdateOneModify(BackUpDir, InstallPath);
                case TypeSelf:
                    return new UpdateOneSelf(BackUpDir, InstallPath);
            }

            return null;
        }

        //获取或是指定此更新可不可以撤销
        protected bool CanUndo
        {
            get { return m_bCanUndo; }
            set { m_bCanUndo = value; }
        }
        //备份目录
        protected string BackUpDir
        {
            get { return m_BackUpDir; }
        }
        //安装目录
        protected string InstallPath
        {
            get { return m_InstallPath; }
        }
        //执行此更新，当出错时抛出异常
        internal virtual void Do()
        {
        }
        //撤销此次更新
        internal virtual void UnDo()
        {
        }
        //确认此次更新
        internal virtual void Submit()
        {
        }

        internal virtual void ReadFromFile(BinaryReader Br)
        {
        }
        /// <summary>
        /// Writes only the type byte. Overrides call this first so ReadFile can pick the class.
        /// </summary>
        internal virtual void WriteToFile(BinaryWriter Bw)
        {
            Bw.Write(m_Type);
        }
        internal virtual string FileInfo
        {
            get { return "正在更新..."; }
        }
    }
    #region 实现注册表更新类
    //类名：UpdateOneRegistry
    //类型：类（继承自UpdateOneBase）
    //功能：实现了与Registry相关的操作
    //注：具体的操作需要具体类完成。
    class UpdateOneRegistry : UpdateOneBase
    {
        /// <summary>
        /// SubKey is relative to HKLM\Software. A non-null strItemValue makes the value a string;
        /// otherwise nItemValue is used as an integer.
        /// </summary>
        internal UpdateOneRegistry(byte Type, string BackUpDir, string InstallPath, string SubKey, string ItemName, string strItemValue, int nItemValue)
            : base(Type, BackUpDir, InstallPath)
        {
            m_SubKeyName = SubKey;
            m_ItemName = ItemName;
            m_strValue = strItemValue;
            m_nValue = nItemValue;
        }
        internal UpdateOneRegistry(byte Type, string BackUpDir, string InstallPath)
            : base(Type, BackUpDir, InstallPath)
        {
        }

        private object m_OldValue;
        private string m_SubKeyName;
        private string m_ItemName;

        private string m_strValue;
        private int m_nValue;
        protected bool IsStringValue
        {
            get { return m_strValue != null; }
        }

        /// <summary>
        /// The string value wins whenever it is non-null. The setter keeps strings as strings and
        /// converts anything else with Convert.ToInt32, which throws for values it cannot convert.
        /// </summary>
        protected object ItemValue
        {
            get
            {
                if (m_strValue != null)
                    return m_strValue;
                else
                    return m_nValue;
            }
            set
            {
                if (value is string)
                    m_strValue = value.ToString();
                else
                    m_nValue = Convert.ToInt32(value);
            }
        }

        /// <summary>
        /// CreateSubKey opens the key, or creates it when absent. DeleteValue with true throws when
        /// the value does not exist.
        /// </summary>
        protected void DeleteItem()
        {
            RegistryKey rk = Registry.LocalMachine;
            RegistryKey rkTemp = rk.CreateSubKey("Software\\" + m_SubKeyName);
            rkTemp.DeleteValue(m_ItemName, true);

            rkTemp.Close();
        }

        protected void UpdateItemValue()
        {
            RegistryKey rk = Registry.LocalMachine;
            RegistryKey rkTemp = rk.CreateSubKey("Software\\" + m_SubKeyName);
            rkTemp.SetValue(m_ItemName, ItemValue);

            rkTemp.Close();
        }

        protected object GetRegistryValue()
        {
            RegistryKey rk = Registry.LocalMachine;
            RegistryKey rkTemp = rk.CreateSubKey("Software\\" + m_SubKeyName);
            object v = rkTemp.GetValue(m_ItemName);
            rkTemp.Close();

            return v;
        }
        /// <summary>
        /// Only captures the current value so UnDo can restore it; subclasses call this before they
        /// change the registry. CanUndo is set even when the value is absent.
        /// </summary>
        internal override void Do()
        {
            m_OldValue = GetRegistryValue();
            CanUndo = true;
        }
        /// <summary>
        /// A null old value means the value did not exist before Do, and nothing is restored in
        /// that case.
        /// </summary>
        internal override void UnDo()
        {
            if (m_OldValue != null)
            {
                ItemValue = m_OldValue;
                UpdateItemValue();
            }
        }

        /// <summary>
        /// Reads fields in the order WriteToFile writes them after the type byte: item name, subkey
        /// name, a flag, then a string when the flag is true or an Int32 otherwise.
        /// </summary>
        internal override void ReadFromFile(BinaryReader Br)
        {
            m_ItemName = Br.ReadString();
            m_SubKeyName = Br.ReadString();
            if (Br.ReadBoolean())
                m_strValue = Br.ReadString();
            else
                m_nValue = Br.ReadInt32();
            base.ReadFromFile(Br);
        }

        internal override void WriteToFile(BinaryWriter Bw)
        {
            base.WriteToFile(Bw);
            Bw.Write(m_ItemName);
            Bw.Write(m_SubKeyName);
            Bw.Write(IsStringValue);
            if (IsStringValue)
                Bw.Write(m_strValue);
            else
                Bw.Write(m_nValue);
        }
    }
    #endregion
    #region 实现删除注册表信息类
    //类名：UpdateOneDeleteRegistor
    //类型：类（继承自UpdateOneRegistry）
    //功能：删除指定的注册表项
    class UpdateOneDeleteRegistor : UpdateOneRegistry
    {
        /// <summary>
        /// ItemName becomes the base SubKey and KeyName the value name that DeleteItem removes. The
        /// stored value is left null and 0.
        /// </summary>
        internal UpdateOneDeleteRegistor(string BackUpDir, string InstallPath, string ItemName, string KeyName)
            : base(TypeDeleteReg, BackUpDir, InstallPath, ItemName, KeyName, null, 0)
        {
        }
        internal UpdateOneDeleteRegistor(string BackUpDir, string InstallPath)
            : base(TypeDeleteReg, BackUpDir, InstallPath)
        {
        }

        /// <summary>
        /// base.Do records the current value first, so UnDo can write it back after the deletion.
        /// </summary>
        internal override void Do()
        {
            base.Do();

            DeleteItem();
        }
    }
    #endregion
}
