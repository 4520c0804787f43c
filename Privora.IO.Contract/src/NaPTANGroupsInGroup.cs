/*
 * Plain parent-to-child link between two groups, by their IDs.
 */
namespace Privora.IO.Contract
{
    public class NaPTANGroupsInGroup
    {
        public string ParentId { get; set; }

        public string ChildId { get; set; }
    }
}
