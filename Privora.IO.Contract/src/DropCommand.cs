/*
 * Carries the drop target in Ids, with its type set by each command.
 */
namespace Privora.IO.Contract {
    public class DropCommand<T> : Command
    {
        public T Ids { get; set; }
    }
}
