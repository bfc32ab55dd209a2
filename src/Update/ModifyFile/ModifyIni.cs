/*
 * Applies a list of add, modify and delete entries, described in XML, to one INI file under the
 * install folder. The constructor resolves and checks the file path and keeps the items node.
 * Modify then walks the item children in document order and writes each change through
 * ReadWriteIniFile.
 */
using System;
using System.IO;
using System.Xml;
using SYRAVIO.DalvoLin.Base;

namespace GetResource.Update.ModifyFile
{
    /// <summary>
    /// 修改Ini文件的功能类
    /// </summary>
    class ModifyIni:ModifyBase
    {
        private string m_InstallPath;
        private ReadWriteIniFile ini;
        private XmlNode xnItems;

        /// <summary>
        /// 初始化对象
        /// </summary>
        /// <param name="xn">配置文件XmlNode</param>
        /// <param name="InstallPath">安装路径</param>
        public ModifyIni(XmlNode xn, string InstallPath)
        {
            m_InstallPath = InstallPath;
            ini = new ReadWriteIniFile(PathInFolder(m_InstallPath, m_InstallPath + xn.SelectSingleNode(TypeInfo.xmlFileName).InnerText));
            xnItems = xn.SelectSingleNode(TypeInfo.xmlItems);
        }

        /// <summary>
        /// Throws IOException unless FileName resolves inside Folder, or to Folder itself,
        /// comparing full paths case-insensitively. For example, Folder C:\App\ with FileName
        /// C:\App\..\x.ini resolves to C:\x.ini and is rejected. The input is returned as given,
        /// not the resolved path.
        /// </summary>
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
        /// 修改Ini文件
        /// </summary>
        public override void Modify()
        {
            for (int i = 0; i < xnItems.ChildNodes.Count; i++)
            {
                // Because xmlItemName is parent and xmlKeyName is name, each entry's parent child
                // holds the section and its name child holds the key. Operation types other than
                // add, modify and delete are skipped.
                switch (xnItems.ChildNodes[i].SelectSingleNode(TypeInfo.xmlOperationType).InnerText)
                { 
                    case TypeInfo.xmlDelete:
                        // An empty key name calls the one-argument DeleteValue with only the
                        // section; otherwise the single key is deleted.
                        if (xnItems.ChildNodes[i].SelectSingleNode(TypeInfo.xmlKeyName).InnerText == "")
                            ini.DeleteValue(xnItems.ChildNodes[i].SelectSingleNode(TypeInfo.xmlItemName).InnerText);
                        else
                            ini.DeleteValue(xnItems.ChildNodes[i].SelectSingleNode(TypeInfo.xmlItemName).InnerText, xnItems.ChildNodes[i].SelectSingleNode(TypeInfo.xmlKeyName).InnerText);                        
                        break;
                    // Add and modify perform the same write, so adding a key that already exists
                    // replaces its value.
                    case TypeInfo.xmlAdd:
                    case TypeInfo.xmlModify:
                        ini.WriteString(xnItems.ChildNodes[i].SelectSingleNode(TypeInfo.xmlItemName).InnerText, xnItems.ChildNodes[i].SelectSingleNode(TypeInfo.xmlKeyName).InnerText, xnItems.ChildNodes[i].SelectSingleNode(TypeInfo.xmlValue).InnerText);                        
                        break;
                }
            }
        }
    }
}
