/*
 * Parses a comma-separated command: the first field is an operator code, the second a route id,
 * and every remaining field is an exception entry.
 */
using System.Linq;

namespace Privora.IO.Contract {
    public class AddExceptionsToSpecifiedServices : AddExceptionsCommand
    {
        public string OperatorCode { get; set; }
        public string RouteNumberId { get; set; }
        public AddExceptionsToSpecifiedServices(string exceptions) 
        {
            var lines = exceptions.Split(',');
            OperatorCode = lines[0];
            RouteNumberId = lines[1];
            InitiateExceptions(string.Join(",",lines.Skip(2)));
        }

    }
}
