/*
 * Names a stop with its stage number and NaPTAN code.
 */
namespace Privora.IO.Contract.Model.TicketMachine
{
    public class Stop
    {
        public string Name { get; set; }
        public int StageId { get; set; }
        public string NaptanCode { get; set; }
    }
}
