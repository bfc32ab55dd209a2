/*
 * Update unit that changes a registry value: base.Do records the current value first, then
 * UpdateItemValue writes the new one.
 */
using Microsoft.Win32;

namespace GetResource.Update
{
    /// <summary>
    /// 该类为用于修改注册表项的更新单元类
    /// </summary>
    internal class UpdateOneUpdateRegistor : UpdateOneRegistry
    {

        internal UpdateOneUpdateRegistor(string BackUpDir, string InstallPath,
            string ItemName, string KeyName, string strItemValue)
            : base(TypeUpdateReg,BackUpDir,InstallPath,ItemName,KeyName,strItemValue,0){}
        internal UpdateOneUpdateRegistor(string BackUpDir, string InstallPath,
            string ItemName, string KeyName, int nItemValue)
            : base(TypeUpdateReg, BackUpDir, InstallPath, ItemName, KeyName, null, nItemValue) { }
        // 只用于将原注册表项下的值回滚到原来的值
        /// <summary>
        /// 用于将原注册表项下的值回滚到原来的值
        /// </summary>
        /// <param name="BackUpDir">备份文件的路径</param>
        /// <param name="InstallPath">安装目的路径</param>
        internal UpdateOneUpdateRegistor(string BackUpDir, string InstallPath)
            : base(TypeUpdateReg, BackUpDir, InstallPath) { }

        internal override void Do()
        {
            //---先做原值备份，在设置新值---
            base.Do();
            UpdateItemValue();
        }

    }
}
