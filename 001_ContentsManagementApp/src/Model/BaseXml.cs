/*
 * Provides the shared machinery for classes that keep one kind of data in XML files under a
 * folder. A subclass supplies the folder, a base file name and an extension; an optional index
 * appended to the base name addresses numbered files. Typed helpers build child elements and read
 * them back. Each reader comes in a strict form that throws XmlElementException and a lenient form
 * that returns a default. Load, Save and CopyXml wrap IO and XML errors in XmlFileIOException,
 * while RemoveXml reports them as false. CreateInstance lets copy operations address a same-type
 * instance in another folder.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security;
using System.Xml;
using System.Xml.Linq;

namespace ContentsManagementApp.Model
{
    public abstract class BaseXml
    {
        /// <summary>
        /// This value means "no number in the file name", and GetFileName drops the index when it
        /// equals it.
        /// </summary>
        protected const int InvalidIndex = -1;
        #region Exception
        /// <summary>
        /// The exception keeps the BaseXml instance that raised it in sender. The subclasses below
        /// prefix their message with that instance's file base name, for example "Playlists: not
        /// found element: name".
        /// </summary>
        public class BaseXmlException : Exception
        {
            public object sender { private set; get; }
            public BaseXmlException(object _sender, string _message) : base(_message) { sender = _sender; }
            public BaseXmlException(object _sender, string _message, Exception _inner) : base(_message, _inner) { sender = _sender; }
        }
        public class XmlElementException : BaseXmlException
        {
            public XmlElementException(BaseXml _sender, string element) : base(_sender, _sender._xmlFileBase + ": not found element: " + element) { }
        }
        public class XmlFormatException : BaseXmlException 
        {
            public XmlFormatException(BaseXml _sender, string _message) : base(_sender, _sender._xmlFileBase + ": illegal format: " + _message) { }
        }
        public class XmlFileIOException : BaseXmlException 
        {
            public XmlFileIOException(BaseXml _sender, Exception _inner) : base(_sender, _sender._xmlFileBase + ": FileIO operation failed.", _inner) { }
        }
        #endregion
        /// <summary>
        /// This lets the base build an instance of the same subclass for another folder. CopyXml
        /// and CreateCopyEntry use it so the destination path gets the same subfolder, base name
        /// and extension. Subclasses pass the argument to their own constructor, so callers must
        /// give the project folder, not the XML folder.
        /// </summary>
        protected abstract BaseXml CreateInstance(string folder);

        private string _xmlFolderName { get; set; }
        private readonly string _xmlFileBase;
        private readonly string _xmlFileExt;

        /// <summary>
        /// fileExt defaults to ".xml"; AutoStartSfc passes ".SFC" instead.
        /// </summary>
        protected BaseXml(string folderName, string fileBase, string fileExt = ".xml")
        {
            _xmlFolderName = folderName;
            _xmlFileBase = fileBase;
            _xmlFileExt = fileExt;
        }

        /// <summary>
        /// For example, base "PlayStyle" with ext ".xml" and index 2 gives "PlayStyle2.xml", while
        /// InvalidIndex gives "PlayStyle.xml".
        /// </summary>
        private string GetFileName(int index = InvalidIndex)
        {
            if(index == InvalidIndex)
            {
                return _xmlFileBase + _xmlFileExt;
            }
            else
            {
                return _xmlFileBase + index + _xmlFileExt;
            }
        }

        public string GetFullPathName(int index = InvalidIndex)
        {
            // The parts are joined with a backslash, so folder "P\CONFIG" with index 2 gives
            // "P\CONFIG\PlayStyle2.xml".
            return _xmlFolderName + @"\" + GetFileName(index);
        }

        public static void AddElement(string _name, string _value, XElement _parentElement)
        {
            var element = new XElement(_name, _value);
            _parentElement.Add(element);
        }

        public static void AddElement(string _name, int _value, XElement _parentElement)
        {
            // LINQ to XML writes the int in XmlConvert form, so -5 becomes "-5".
            var element = new XElement(_name, _value);
            _parentElement.Add(element);
        }

        public static void AddElement(string _name, bool _value, XElement _parentElement)
        {
            // The value is stored as 1 or 0 rather than "true"/"false" so that LoadElementBool can
            // read it back through LoadElementInt.
            AddElement(_name, _value ? 1 : 0, _parentElement);
        }

        static private string GetElementValueImpl(XElement _element, string _elementName)
        {
            // Only direct children are searched and the first match is taken. Null means the
            // element is absent, and the Load helpers treat that as missing.
            var targetElement = _element.Element(_elementName);
            if(targetElement == null)
            {
                return null;
            }

            return targetElement.Value;
        }
        
        /// <summary>
        /// This is the strict form: a missing element throws XmlElementException naming it, while
        /// an empty element returns an empty string.
        /// </summary>
        public string LoadElementString(XElement _element, string _elementName)
        {
            var element = GetElementValueImpl(_element, _elementName);
            if(element == null)
            {
                throw new XmlElementException(this, _elementName);
            }

            return element;
        }

        /// <summary>
        /// This is the lenient form, which returns def_value when the element is absent.
        /// </summary>
        public string LoadElementString(XElement _element, string _elementName, string def_value)
        {
            try
            {
                var element = GetElementValueImpl(_element, _elementName);
                return element ?? def_value;
            }
            catch (BaseXmlException)
            {
                return def_value;
            }
        }

        /// <summary>
        /// This is the strict form. A missing element, unparsable text such as "abc", or a value
        /// beyond int range all throw XmlElementException.
        /// </summary>
        public int LoadElementInt(XElement _element, string _elementName)
        {
            try
            {
                var element = LoadElementString(_element, _elementName);
                return int.Parse(element);
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                throw new XmlElementException(this, _elementName);
            }
        }

        /// <summary>
        /// This is the lenient form: missing, unparsable or out-of-range text all return def_value.
        /// </summary>
        public int LoadElementInt(XElement _element, string _elementName, int def_value)
        {
            try
            {
                var element = GetElementValueImpl(_element, _elementName);
                return element != null ? int.Parse(element) : def_value;
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                return def_value;
            }
        }

        /// <summary>
        /// Hex digits are parsed without a prefix, so "1A" gives 26, while "0x1A" fails and throws
        /// XmlElementException.
        /// </summary>
        public int LoadElementHex(XElement _element, string _elementName)
        {
            try
            {
                var element = LoadElementString(_element, _elementName);
                return int.Parse(element, NumberStyles.HexNumber);
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                throw new XmlElementException(this, _elementName);
            }
        }
        
        /// <summary>
        /// This is the lenient hex form, where every failure returns def_value.
        /// </summary>
        public int LoadElementHex(XElement _element, string _elementName, int def_value)
        {
            try
            {
                var element = GetElementValueImpl(_element, _elementName);
                return element != null ? int.Parse(element, NumberStyles.HexNumber) : def_value;
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                return def_value;
            }
        }

        public bool LoadElementBool(XElement _element, string _elementName)
        {
            // Any nonzero integer reads as true, so "2" gives true, while missing or non-integer
            // text throws.
            return LoadElementInt(_element, _elementName) != 0;
        }

        public bool LoadElementBool(XElement _element, string _elementName, bool def_value)
        {
            // The default is turned into 1 or 0 before reading, so a missing or bad element gives
            // back def_value.
            return LoadElementInt(_element, _elementName, def_value ? 1 :0) != 0;
        }

        /// <summary>
        /// The file for the given index is written through FileSystemUtil. The listed IO and XML
        /// errors are rethrown as XmlFileIOException with the original kept as the inner exception.
        /// </summary>
        protected void Save(XElement _rootElement, int index = InvalidIndex)
        {
            try
            {
                FileSystemUtil.SaveXml(GetFullPathName(index), _rootElement);
            }
            catch (Exception ex) when (ex is IOException || ex is XmlException || ex is UnauthorizedAccessException || ex is InvalidOperationException)
            {
                throw new XmlFileIOException(this, ex);
            }
        }

        protected XElement Load(int index = InvalidIndex)
        {
            try
            {
                // Only the root element is returned. A missing file or folder raises an
                // IOException subtype, which becomes XmlFileIOException.
                return XDocument.Load(GetFullPathName(index)).Root;
            }
            catch (Exception ex) when (ex is IOException || ex is XmlException || ex is FormatException || ex is SecurityException)
            {
                throw new XmlFileIOException(this, ex);
            }
        }

        /// <summary>
        /// The file for this index is copied to the same-named file under the destination project,
        /// overwriting any file already there.
        /// </summary>
        public void CopyXml(string dstFolder, int index = InvalidIndex)
        {
            try
            {
                var copyWriter = CreateInstance(dstFolder);
                File.Copy(GetFullPathName(index), copyWriter.GetFullPathName(index), true);
            }
            catch(Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                throw new XmlFileIOException(this, ex);
            }
        }

        public void CreateFolder()
        {
            FileSystemUtil.CreateFolder(_xmlFolderName);
        }

        /// <summary>
        /// Only the source/destination pair is built and the disk is not touched, so the source
        /// file need not exist.
        /// </summary>
        public CopyFileItem CreateCopyEntry(string dstFolder, int index = InvalidIndex)
        {
            var copyWriter = CreateInstance(dstFolder);
            return new CopyFileItem(GetFullPathName(index), copyWriter.GetFullPathName(index));
        }

        /// <summary>
        /// ファイルの削除
        /// </summary>
        /// <param name="index"> -1でファイル名なしで削除 </param>
        /// <returns>ファイルが存在したか</returns>
        public bool RemoveXml(int index = InvalidIndex)
        {
            // The result is true only when the file existed and was deleted; an absent file or an
            // IO or access error returns false instead of throwing.
            try
            {
                var path = GetFullPathName(index);
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return false;
            }
            return true;
        }

        public bool RemoveAllXml()
        {
            try
            {

                // The pattern matches the base name followed by anything, and the loop then keeps
                // only files whose remainder is a positive integer. For base "Playlist" in \LIST,
                // Playlist3.xml is deleted. Playlist.xml, Playlist0.xml and Playlists.xml are
                // kept, the last because "s" is not a number.
                var files = Directory.GetFiles(_xmlFolderName, _xmlFileBase + "*" + _xmlFileExt);
                foreach (var file in files)
                {
                    var t_path = Path.GetFileNameWithoutExtension(file);
                    if (t_path.Length > _xmlFileBase.Length)
                    {
                        var t_path2 = t_path.Substring(_xmlFileBase.Length);
                        var val = 0;
                        if (int.TryParse(t_path2, out val) && val > 0)
                        {
                            FileSystemUtil.SafeDeleteFile(file, false);
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                // A missing folder raises DirectoryNotFoundException, which is an IOException, so
                // the method returns false here.
                return false;
            }

            return true;
        }

        public bool IsFileExist(int index = InvalidIndex)
        {
            
            return File.Exists(GetFullPathName(index));
        }

    }
}
