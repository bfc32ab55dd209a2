/*
 * Base type and factory for the config-file edit steps. initModify reads the node's type child and
 * builds a ModifyXml for xml or a ModifyIni for ini, each bound to a file under the install path,
 * and callers then run Modify on it.
 */
using System.Xml;

namespace GetResource.Update.ModifyFile
{
    /// <summary>
    /// 修改文件工具的基类。
    /// </summary>
    class ModifyBase
    {
        /// <summary>
        /// 初始化ModifyBase
        /// </summary>
        public ModifyBase()
        { 
        }

        /// <summary>
        /// 修改文件的虚方法，修改文件时调用
        /// </summary>
        public virtual void Modify()
        { 
        }

        /// <summary>
        /// 根据用于修改配置文件的XmlNode类型初始化外部调用类
        /// </summary>
        /// <param name="xn">XmlNode对象</param>
        /// <param name="InstallPath">安装路径</param>
        /// <returns></returns>
        public static ModifyBase initModify(XmlNode xn, string InstallPath)
        {
            // Any other type value returns null. A node with no type child makes SelectSingleNode
            // return null, and this line then throws.
            switch (xn.SelectSingleNode(TypeInfo.xmlFileType).InnerText)
            {
                case TypeInfo.xmlXmlFile:
                    return new ModifyXml(xn,InstallPath);
                case TypeInfo.xmlIniFile:
                    return new ModifyIni(xn, InstallPath);
            }
            return null;
        }
    }
}
