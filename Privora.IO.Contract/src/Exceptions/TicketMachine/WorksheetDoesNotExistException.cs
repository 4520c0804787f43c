/*
 * Signals a worksheet that is missing or misnamed, passing the file and sheet names to the base
 * class.
 */
namespace Privora.IO.Contract.Exceptions.TicketMachine
{
    public class WorksheetDoesNotExistException : ExcelException
    {
        public override string Message => $"The worksheet [{SheetName}] does not exist or has an incorrect name.";

        public WorksheetDoesNotExistException(string filename, string sheetName) : base(filename, sheetName)
        {
        }
    }
}
