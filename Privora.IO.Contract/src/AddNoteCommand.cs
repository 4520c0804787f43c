/*
 * Holds a note code and text pair; Id selects the route or operator for targeted notes.
 */
using Privora.IO.Contract.Model;
using System.Collections.Generic;

namespace Privora.IO.Contract {
    public class AddNoteCommand:Command
    {
        public string Id { get; set; }
        public KeyValuePair<string,string> Note { get; set; }
    }
}
