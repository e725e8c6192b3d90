/*
 * Helpers for writing and reading single-value child elements in LINQ to XML trees, and for
 * building XML file paths. The AddEelemnt overloads append a child holding a string, an int, or a
 * bool stored as 1 or 0. The LoadValueElement overloads read a named child back as int, hex int,
 * bool or string. They return 0 on success and -1 when the child is missing or cannot be parsed.
 * The path helpers create the target directory before forming the file name.
 */
using System;
using System.IO;
using System.Xml;
using ContentsManagementApp.Common;
using System.Xml.Linq;

namespace ContentsManagementApp.Model
{
	public static class XmlUtil
	{
        /// <summary>
        /// Any exception while building or adding the element is caught and not rethrown, so the
        /// parent can come back without the new child.
        /// </summary>
        public static void AddEelemnt(string _name, string _value, ref XElement _parentElement)
        {
            try
            {
                XElement element = new XElement(_name, _value);
                _parentElement.Add(element);
            }
            catch (Exception e)
            {
                if (e is XmlException)
                { 
                }
            }
        }

        public static void AddEelemnt(string _name, int _value, ref XElement _parentElement)
        {
            try
            {
                XElement element = new XElement(_name, _value);
                _parentElement.Add(element);
            }
            catch (Exception e)
            {
                if ( e is XmlException )
                {
                }
            }
        }

        /// <summary>
        /// Writes true as 1 and false as 0, the form the bool LoadValueElement reads back.
        /// </summary>
        public static void AddEelemnt(string _name, bool _value, ref XElement _parentElement)
        {
            int value = 0;
            if (_value == true)
            {
                value = 1;
            }
            
            try
            {
                XElement element = new XElement(_name, value);
                _parentElement.Add(element);
            }
            catch (Exception e)
            {
                if ( e is XmlException)
                {
                }
            }
        }

        /// <summary>
        /// Parses the child's text as hexadecimal with no 0x prefix, so "1F" gives 31. "FFFFFFFF"
        /// parses to -1, the same as the failure value, so check the return code. Other exceptions
        /// are rethrown.
        /// </summary>
        public static int LoadValueElementHex(XElement _element, string _elementName, out int _value)
        {
            XElement element = _element.Element(_elementName);

            if (element != null)
            {
                try
                {
                    _value = int.Parse(element.Value, System.Globalization.NumberStyles.HexNumber);
                }
                catch (Exception e)
                {
                    if (e is ArgumentNullException || e is FormatException || e is OverflowException)
                    {
                        _value = -1;
                        return -1;
                    }
                    else
                    {
                        throw;
                    }
                }

                return 0;
            }
            
            _value = -1;

            return -1;
        }

        /// <summary>
        /// Parses decimal text with the current culture. A stored -1 also yields -1 in _value, so
        /// only the return code tells success.
        /// </summary>
        public static int LoadValueElement(XElement _element, string _elementName, out int _value)
        {
            XElement element = _element.Element(_elementName);

            if (element != null)
            {
                try
                {
                    _value = int.Parse(element.Value);
                }
                catch (Exception e)
                {
                    if (e is ArgumentNullException || e is FormatException || e is OverflowException)
                    {
                        _value = -1;
                        return -1;
                    }
                    else
                    {
                        throw;
                    }
                }

                return 0;
            }

            _value = -1;

            return -1;
        }

        /// <summary>
        /// Only 1 maps to true. Any other integer, such as 0 or 2, gives false and returns 0, while
        /// text that is not a number gives false and returns -1.
        /// </summary>
        public static int LoadValueElement(XElement _element, string _elementName, out bool _value)
        {
            XElement element = _element.Element(_elementName);

            if (element != null)
            {
                int num;
                try
                {
                    num = int.Parse(element.Value);
                }
                catch (Exception e)
                {
                    if (e is ArgumentNullException || e is FormatException || e is OverflowException)
                    {
                        _value = false;
                        return -1;
                    }
                    else
                    {
                        throw;
                    }
                }

                if (num == 1)
                {
                    _value = true;
                }
                else
                {
                    _value = false;
                }

                return 0;
            }

            _value = false;

            return -1;
        }

        /// <summary>
        /// Value joins all descendant text, and an empty element gives an empty string; null is set
        /// only when the child is missing.
        /// </summary>
        public static int LoadValueElement(XElement _element, string _elementName, out string _value)
        {
            XElement element = _element.Element(_elementName);

            if (element != null)
            {
                _value = element.Value;
                return 0;
            }
            
            _value = null;

            return -1;
        }


        /// <summary>
        /// Joins base and directory, creates that directory through FileSystemUtil, then appends
        /// filename, id and .xml. For example proj, ev, event and 3 give proj\ev\event3.xml. A
        /// negative id returns -1 with an empty path. If the directory cannot be created, _dstPath
        /// holds only the directory path.
        /// </summary>
        public static int GenerateIdAddXmlPath(string _inputPath, string _directoryName, string _filename, int _id, out string _dstPath)
        {
            if (_id < 0)
            {
                _dstPath = "";
                return -1;
            }

            _dstPath = Path.Combine(_inputPath, _directoryName);
            if (FileSystemUtil.CreateDirectory(_dstPath) != 0)
            {
                return -1;
            }

            _dstPath = _dstPath + "\\" + _filename + _id + ".xml";

            return 0;
        }

        /// <summary>
        /// Same as above without an id. If the directory cannot be created, _dstPath holds the
        /// directory path, not a file path.
        /// </summary>
        public static int GenerateXmlPath(string _inputPath, string _directoryName, string _filename, out string _dstPath)
        {
            _dstPath = Path.Combine(_inputPath, _directoryName);
            if (FileSystemUtil.CreateDirectory(_dstPath) != 0)
            {
                return -1;
            }

            _dstPath = _dstPath + "\\" + _filename + ".xml";

            return 0;
        }
    }
}
