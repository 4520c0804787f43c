/*
 * Reads the SchemaVersion attribute of the TransXChange element from the XML files passed to the
 * constructor. ReturnFirstVersionNumber reads only the first file. ReturnAllVersionNumbers returns
 * a version only when every file exists, has that element and agrees on the version. Both load
 * files through GetXmlNodeList.
 */
using System;
using System.Linq;
using System.Xml;

namespace Privora.IO.Core.Helper.TXC
{
    [Obsolete("TransXChangeVersionChecker will be removed in next version, Use the ITxcMetaDataReader to read the TXC version")]
    public class TransXChangeVersionChecker
    {
        /// <summary>
        /// Returned by ReturnAllVersionNumbers whenever the files do not share one readable
        /// version.
        /// </summary>
        private readonly string _default = string.Empty;
    
        private string[] _filenames { get; set; }

        public TransXChangeVersionChecker(string[] filenames)
        {
            _filenames = filenames;
        }

        public string ReturnFirstVersionNumber()
        {
            var returnValue = "";

            // Uses only the first path and does not check that the file exists, unlike
            // ReturnAllVersionNumbers.
            var lst = GetXmlNodeList(_filenames[0]);
            if (lst.Count > 0)
            {
                returnValue = lst.Item(0).Attributes["SchemaVersion"].Value;
            }
            return returnValue;
        }

        public string ReturnAllVersionNumbers()
        {
            var returnValue = "";

            var count = _filenames.Count();
            for (var index = 0; index < count; index++)
            {
                // Returns at the first missing file, file without the element, or mismatched
                // version, and reads no further files; for example, versions 2.1, 2.1 and 2.5 stop
                // at the third file with the empty default.
                if (!System.IO.File.Exists(_filenames[index]))
                {
                    return _default;
                }

                var lst = GetXmlNodeList(_filenames[index]);
                if (lst.Count == 0)
                {
                    return _default;
                }

                if (index == 0)
                {
                    returnValue = lst.Item(0).Attributes["SchemaVersion"].Value;
                }
                else if (returnValue != lst.Item(0).Attributes["SchemaVersion"].Value)
                {
                    return _default;
                }
            }
            return returnValue;
        }
        
        public XmlNodeList GetXmlNodeList(string filename)
        {
            try
            {
                var document = new XmlDocument();
                // With no resolver, the document loads without fetching external DTDs or entities.
                document.XmlResolver = null;
                document.Load(filename);
                return document.GetElementsByTagName("TransXChange");
            }
            catch (XmlException exception)
            {
                throw exception;
            }
        }
    }
}
