namespace GetResource.Update.ModifyFile
{
    /// <summary>
    /// Several names share a value, so one XML child plays more than one role. "name" is file name,
    /// key, node name and attribute name. "parent" is INI section and XPath. "type" is file kind on
    /// the file node and operation on an item. Changing one constant changes every role that shares
    /// it.
    /// </summary>
    class TypeInfo
    {
        /// <summary>
        /// Xml文件类型属性
        /// </summary>
        internal const string xmlFileType = "type";
        /// <summary>
        /// Xml类型值
        /// </summary>
        internal const string xmlXmlFile = "xml";
        /// <summary>
        /// Ini类型值
        /// </summary>
        internal const string xmlIniFile = "ini";
        /// <summary>
        /// 属性值
        /// </summary>
        internal const string xmlFileName = "name";
        /// <summary>
        /// 修改的项目组(XmlNode集合)
        /// </summary>
        internal const string xmlItems = "items";
        /// <summary>
        /// 父对象属性值
        /// </summary>
        internal const string xmlItemName = "parent";
        /// <summary>
        /// 此对象的名称
        /// </summary>
        internal const string xmlKeyName = "name";
        /// <summary>
        /// 此对象的值(Xml)
        /// </summary>
        internal const string xmlValue = "value";
        /// <summary>
        /// 父对象的XPath
        /// </summary>
        internal const string xmlXPath = "parent";
        /// <summary>
        /// Xml操作类型
        /// </summary>
        internal const string xmlOperationType = "type";
        /// <summary>
        /// Xml操作类型之add
        /// </summary>
        internal const string xmlAdd = "add";
        /// <summary>
        /// Xml操作类型之delete
        /// </summary>
        internal const string xmlDelete = "delete";
        /// <summary>
        /// Xml操作类型之modify
        /// </summary>
        internal const string xmlModify = "modify";
        /// <summary>
        /// Xml中节点名称(用于新生成的节点)
        /// </summary>
        internal const string xmlNodeName = "name";
        /// <summary>
        /// Xml节点中的属性名
        /// </summary>
        internal const string xmlAttributeName = "name";
        /// <summary>
        /// Xml节点中的属性值
        /// </summary>
        internal const string xmlAttributeValue = "value";
        /// <summary>
        /// Xml节点属性组
        /// </summary>
        internal const string xmlProperties = "properties";
        /// <summary>
        /// Xml节点属性
        /// </summary>
        internal const string xmlProperty = "property";
    }
}
