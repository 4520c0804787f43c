/*
 * Signals a worksheet with no content, carrying the file and sheet names to the ExcelException
 * base.
 */
namespace Privora.IO.Contract.Exceptions.TicketMachine
{
    public class EmptySheetException : ExcelException
    {
        public override string Message => "The worksheet is empty.";

        public EmptySheetException(string filename, string sheetName) : base(filename, sheetName)
        {
        }
    }
}
