/*
 * Holds two string-to-string dictionaries, created empty by the constructor so callers can add
 * entries without checking for null.
 */
using System.Collections.Generic;

namespace Privora.IO.Core.Helper
{
    public class TxctoCIFConvertionResut
    {
        public Dictionary<string, string> ResultFiles;
        public Dictionary<string, string> Exceptions;
        
        public TxctoCIFConvertionResut()
        {
            ResultFiles = new Dictionary<string, string>();
            Exceptions = new Dictionary<string, string>();
        }
    }
}
