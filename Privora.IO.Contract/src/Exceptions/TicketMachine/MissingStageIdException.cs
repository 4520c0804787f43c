/*
 * Signals a stage id found in a sheet but absent from the fares, keeping the file and sheet names
 * for the message.
 */
namespace Privora.IO.Contract.Exceptions.TicketMachine
{
    public class MissingStageIdException : ExcelException
    {
        public override string Message => $"Stageid is present at [{SheetName}] but not found in Fares. We will ignore this stageid from [{SheetName}] from [{Filename}].";

        public MissingStageIdException(string filename, string sheetName) : base(filename, sheetName)
        {
        }
    }
}
