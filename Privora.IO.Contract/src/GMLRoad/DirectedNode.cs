/*
 * Adds a grade separation number to the link-id-plus-orientation record, used for a link's
 * directed nodes.
 */
using System;

namespace Privora.IO.Contract.GMLRoad
{
    [Serializable]
    public class DirectedNode : DirectedLink
    {
        public int GradeSeparation { get; set; }

        public DirectedNode()
        {
        }
    }
}
