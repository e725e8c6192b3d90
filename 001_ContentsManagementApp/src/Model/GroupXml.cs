/*
 * Stores the group's client names as client elements in CONFIG\GROUP\Group.xml under a project
 * folder. Export writes the list in order, and Import reads it back, returning an empty list when
 * the file does not exist.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace ContentsManagementApp.Model
{
    public class GroupXml : BaseXml
    {
        private const string XML_ROOT_NAME = "group";
        private const string XML_CLIENT_NAME = "client";
        private const string XML_FOLDER = @"\CONFIG\GROUP";
        private const string XML_FILEBASE = "Group";

        public GroupXml(string projectorFolder)
            : base(projectorFolder + XML_FOLDER, XML_FILEBASE)
        {
        }

        protected override BaseXml CreateInstance(string projectorFolder)
        {
            return new GroupXml(projectorFolder);
        }

        public void Export(List<string> groupList)
        {
            var rootElement = new XElement(XML_ROOT_NAME);

            // Each name becomes one client element, and the list order is kept.
            groupList.ForEach(x =>
            {
                AddElement(XML_CLIENT_NAME, x, rootElement);
            });

            Save(rootElement, InvalidIndex);
        }

        public List<string> Import()
        {
            var clientList = new List<string>();
            if (IsFileExist())
            {
                var rootElement = Load(InvalidIndex);
                var elements = rootElement.Elements(XML_CLIENT_NAME);
                foreach (var element in elements)
                {
                    clientList.Add(element.Value);
                }

                // All clients are read before the count check, so a file with 17 or more entries
                // throws XmlFormatException rather than returning a partial list.
                if (16 < clientList.Count())
                {
                    throw new XmlFormatException(this, "groupList.Count() over 16.");
                }
            }

            return clientList;
        }
    }
}
