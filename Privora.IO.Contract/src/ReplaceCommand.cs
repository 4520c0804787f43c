/*
 * Command whose Lookup pairs a typed key with its replacement string.
 */
using System.Collections.Generic;

namespace Privora.IO.Contract {
    public class ReplaceCommand<T> : Command
    {
        public KeyValuePair<T, string> Lookup { get; set; }
    }
}
