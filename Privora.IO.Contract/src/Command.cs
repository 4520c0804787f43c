/*
 * Base for preprocessing commands; Type chooses which CommandHelper branch runs.
 */
namespace Privora.IO.Contract {
    public class Command
    {
        public PreProcessCommadType Type { get; set; }
    }
}
