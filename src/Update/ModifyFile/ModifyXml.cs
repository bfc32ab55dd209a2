/*
 * Edits one XML file under the install folder according to an items list. The constructor checks
 * the path and loads the document. Modify runs each item's XPath, held in its parent child, and
 * for every matched node adds a child element, or modifies or deletes matching children. addNode
 * and modifyNode share createAttribute to copy property name/value pairs onto elements. All
 * changes stay in memory until the single Save at the end, so an exception partway through leaves
 * the file on disk as it was.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;

namespace GetResource.Update.ModifyFile
{
    /// <summary>
    /// 修改Xml文件的操作类
    /// </summary>
    class ModifyXml:ModifyBase
    {
        /// <summary>
        /// 初始化对象
        /// </summary>
        /// <param name="xn">配置文件的XmlNode</param>
        /// <param name="InstallPath">安装路径</param>
        public ModifyXml(XmlNode xn,string InstallPath)
        {
            m_FilePath = PathInFolder(InstallPath, InstallPath+xn.SelectSingleNode(TypeInfo.xmlFileName).InnerText);
            xd = new XmlDocument();
            xd.Load(m_FilePath);
            xmlItems = xn.SelectSingleNode(TypeInfo.xmlItems);                
        }

        private string m_FilePath;
        private XmlDocument xd;
        private XmlNode xmlItems;

        /// <summary>
        /// Same containment check as ModifyIni: throws IOException when FileName resolves outside
        /// Folder, and returns FileName unchanged otherwise.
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
        /// 修改Xml文件
        /// </summary>
        public override void Modify()
        {
            // Items run in order, so a later item's XPath sees nodes that earlier items added or
            // removed. An XPath that matches nothing does nothing, and an unknown type is ignored.
            for (int i = 0; i < xmlItems.ChildNodes.Count; i++)
            {
                foreach (XmlNode xnNode in xd.SelectNodes(xmlItems.ChildNodes[i].SelectSingleNode(TypeInfo.xmlXPath).InnerText))
                {
                    switch (xmlItems.ChildNodes[i].SelectSingleNode(TypeInfo.xmlOperationType).InnerText)
                    {
                        case TypeInfo.xmlAdd:                            
                            xnNode.AppendChild(addNode(xmlItems.ChildNodes[i]));
                            break;
                        case TypeInfo.xmlModify:
                            modifyNode(xnNode, xmlItems.ChildNodes[i]);
                            break;
                        case TypeInfo.xmlDelete:
                            deleteNode(xnNode, xmlItems.ChildNodes[i]);
                            break;
                    }
                }
            }
            xd.Save(m_FilePath);
        }

        /// <summary>
        /// 添加XmlNode的方法。
        /// </summary>
        /// <param name="xnItem">配置文件中的一个xmlItem</param>
        /// <returns>返回一个新建的XmlElement对象</returns>
        private XmlNode addNode(XmlNode xnItem)
        {
            // The new element is named by the item's name child, and an empty value leaves it with
            // no text. For example, name setting, value 5 and one property key=a give <setting
            // key="a">5</setting>.
            XmlElement xnAdd = xd.CreateElement(xnItem.SelectSingleNode(TypeInfo.xmlKeyName).InnerText);
            if (xnItem.SelectSingleNode(TypeInfo.xmlValue).InnerText != "")
                xnAdd.InnerText = xnItem.SelectSingleNode(TypeInfo.xmlValue).InnerText;
            return createAttribute(xnAdd, xnItem.SelectSingleNode(TypeInfo.xmlProperties));
        }

        /// <summary>
        /// 为XmlElement对象添加属性
        /// </summary>
        /// <param name="xnAdd">要添加属性的XmlElement对象</param>
        /// <param name="xmlProperties">包含属性的配置文件XmlNode</param>
        /// <returns>返回XmlElement对象</returns>
        private XmlElement createAttribute(XmlElement xnAdd, XmlNode xmlProperties)
        {
            // SetAttribute overwrites an attribute that already exists, so properties can both add
            // and change attributes.
            foreach (XmlNode xn in xmlProperties.SelectNodes(TypeInfo.xmlProperty))
            {
                xnAdd.SetAttribute(xn.SelectSingleNode(TypeInfo.xmlKeyName).InnerText, xn.SelectSingleNode(TypeInfo.xmlValue).InnerText);                
            }
            return xnAdd;            
        }

        /// <summary>
        /// 根据配置文件修改XmlNode
        /// </summary>
        /// <param name="xnparent">父对象</param>
        /// <param name="xnItem">XmlNode的配置对象</param>
        private void modifyNode(XmlNode xnparent,XmlNode xnItem)
        {
            // The item's name is used as a relative XPath under the matched parent, and only the
            // first child that qualifies is changed. A child qualifies if its text equals a
            // non-empty item value, or if the attribute named in the item's property equals that
            // property's value. GetAttribute returns an empty string for a missing attribute, so
            // an empty property value matches children that lack the attribute. Each selected node
            // is cast to XmlElement.
            foreach (XmlNode xnNode in xnparent.SelectNodes(xnItem.SelectSingleNode(TypeInfo.xmlKeyName).InnerText))
            {
                XmlElement xn = (XmlElement)xnNode;
                if ((xnItem.SelectSingleNode(TypeInfo.xmlValue).InnerText == xn.InnerText && xn.InnerText != "")
                    || (xn.GetAttribute(xnItem.SelectSingleNode(TypeInfo.xmlProperty).SelectSingleNode(TypeInfo.xmlKeyName).InnerText) 
                    == xnItem.SelectSingleNode(TypeInfo.xmlProperty).SelectSingleNode(TypeInfo.xmlValue).InnerText))
                {
                    // The new text comes from the value child under properties, not from the
                    // item's own value, which is only used for matching. An empty or absent value
                    // keeps the current text.
                    XmlNode xnText = xnItem.SelectSingleNode(TypeInfo.xmlProperties).SelectSingleNode(TypeInfo.xmlValue);
                    if (xnText != null && xnText.InnerText != "")
                        xn.InnerText = xnText.InnerText;
                    createAttribute(xn, xnItem.SelectSingleNode(TypeInfo.xmlProperties));
                    break;
                }
            }
        }

        /// <summary>
        /// 根据配置文件删除XmlNode
        /// </summary>
        /// <param name="xnparent">父对象</param>
        /// <param name="xnItem">XmlNode的配置对象</param>
        private void deleteNode(XmlNode xnparent, XmlNode xnItem)
        {
            // Uses the same matching as modifyNode, but removes every qualifying child. The
            // results are copied to a list first so that removing nodes does not disturb the
            // iteration.
            foreach (XmlNode xnNode in xnparent.SelectNodes(xnItem.SelectSingleNode(TypeInfo.xmlKeyName).InnerText).Cast<XmlNode>().ToList())
            {
                XmlElement xn = (XmlElement)xnNode;
                if ((xnItem.SelectSingleNode(TypeInfo.xmlValue).InnerText == xn.InnerText && xn.InnerText != "")
                    || (xn.GetAttribute(xnItem.SelectSingleNode(TypeInfo.xmlProperty).SelectSingleNode(TypeInfo.xmlKeyName).InnerText)
                    == xnItem.SelectSingleNode(TypeInfo.xmlProperty).SelectSingleNode(TypeInfo.xmlValue).InnerText))
                {
                    xnNode.ParentNode.RemoveChild(xnNode);
                }
            }
        }
    }
}
