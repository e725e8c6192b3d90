/*
 * Reads and writes each custom filter's auto level flag in the XML file that the BaseXml
 * constructor sets up from the USER_SHAPE path, the UserShape name and the .xml extension. Filters
 * map to user_shape elements by position, so Export's list order decides which filter Import
 * updates.
 */
using System.Linq;
using System.Collections.Generic;
using System.Xml.Linq;

namespace ContentsManagementApp.Model
{
    /// <summary>
    /// EMP-1816がサポートするユーザーシェイプファイルの共通情報（autoLevel）を保持したXMLファイルの管理を行う
    /// </summary>
    public class UserShapeXml : BaseXml
    {
        const string FORLDER_NAME_USER_SHAPE = @"\USER_SHAPE";
        const string FILE_NAME_USER_SHAPE_XML = "UserShape";

        const string XML_ELEMENT_USER_SHAPE_ROOT = "user_shapes";
        const string XML_ELEMENT_USER_SHAPE = "user_shape";
        const string XML_ELEMENT_AUTO_LEVEL = "autolevel";

        const int CUSTOM_FILTER_DEFAULT_VALUE = 1;

        public UserShapeXml(string projectorFolder) : base(projectorFolder + FORLDER_NAME_USER_SHAPE, FILE_NAME_USER_SHAPE_XML, ".xml")
        {
        }

        protected override BaseXml CreateInstance(string projectorFolder)
        {
            return new UserShapeXml(projectorFolder);
        }

        /// <summary>ファイルからオートレベル情報を読み込んで戻す</summary>
        public void Import(List<CustomFilter> _list)
        {
            // Elements are matched to list entries in order. The loop stops once the list is full,
            // so extra elements are ignored. Entries past the last element keep their AutoLevel,
            // and the list needs at least one entry whenever the file has an element.
            XElement root = Load(InvalidIndex);
            int index = 0;
            foreach (XElement element in root.Elements(XML_ELEMENT_USER_SHAPE))
            {
                _list[index++].AutoLevel = LoadElementBool(element, XML_ELEMENT_AUTO_LEVEL);
                if(index >= _list.Count)
                {
                    return;
                }
            }
        }

        /// <summary>UserShapeのautolevel情報をマージしてXMLに保存する</summary>
        public void Export(List<CustomFilter> _list)
        {
            // Builds a new root with one user_shape element per filter in list order, so the saved
            // file holds only this list's values.
            XElement root = new XElement(XML_ELEMENT_USER_SHAPE_ROOT);

            foreach (CustomFilter model in _list)
            {
                XElement userShape = new XElement(XML_ELEMENT_USER_SHAPE);
                AddElement(XML_ELEMENT_AUTO_LEVEL, model.AutoLevel, userShape);
                root.Add(userShape);
            }
            Save(root, InvalidIndex);
        }
    }
}
