/*
 * Serializable record pairing a link id with an orientation, which RoadReader fills from
 * directedLink attributes.
 */
using System;

namespace Privora.IO.Contract.GMLRoad
{
    [Serializable]
    public class DirectedLink
    {
        public Orientation Orientation { get; set; }
        public string LinkId { get; set; }

        public DirectedLink()
        {
        }
    }
}
