/*
 * Update unit that deletes a file, after base.Do has made its backup.
 */
using System.IO;

namespace GetResource.Update
{
    /// <summary>
    /// 删除某个文件的更新单元类
    /// </summary>
    internal class UpdateOneDeleteFile : UpdateOneFile
    {
        internal UpdateOneDeleteFile(string BackUpDir, string InstallPath, string DstDir, string FileName)
            : base(TypeDeleteFile, BackUpDir, InstallPath, DstDir, FileName) { }
        internal UpdateOneDeleteFile(string BackUpDir, string InstallPath)
            : base(TypeDeleteFile, BackUpDir, InstallPath) { }

        internal override void Do()
        {
            //---先拷贝备份文件---
            base.Do();
            //---删除原文件---
            File.Delete(DstFileName);
        }
    }
}
