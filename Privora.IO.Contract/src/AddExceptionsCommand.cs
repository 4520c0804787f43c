using System.Collections.Generic;
using Privora.IO.Contract.Model;

namespace Privora.IO.Contract {
    public class AddExceptionsCommand : Command
    {
        /// <summary>
        /// Each entry pairs a date range with the operation code parsed from the command text.
        /// </summary>
        public List<KeyValuePair<DateRange, CIFQEOperationCode>> Exceptions { get; set; }

        public AddExceptionsCommand()
        {
            Exceptions = new List<KeyValuePair<DateRange, CIFQEOperationCode>>();
        }
        /// <summary>
        /// Input is comma-separated entries, each "start end flag" separated by single spaces, for
        /// example "20240101 20240107 0,20240201 20240203 1".
        /// </summary>
        public AddExceptionsCommand(string exceptions) : this()
        {
            InitiateExceptions(exceptions);
        }      

        protected void InitiateExceptions(string exceptions)
        {
            foreach(var e in exceptions.Split(','))
            {
                var pair = e.Split(' ');
                var dateRange = new DateRange(pair[0].ToDateTime(), pair[1].ToDateTime(), null, null);
                // A flag of "0" maps to NotOperate, and any other value maps to
                // Operate. An entry with fewer than three space-separated parts throws.
                Exceptions.Add(new KeyValuePair<DateRange, CIFQEOperationCode>(dateRange, pair[2]=="0"? CIFQEOperationCode.NotOperate: CIFQEOperationCode.Operate));
            }
        }
    }
}
