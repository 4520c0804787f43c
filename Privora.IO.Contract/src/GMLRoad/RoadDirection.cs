namespace Privora.IO.Contract.GMLRoad
{
    /// <summary>
    /// The sign carries the travel direction: zero for both ways, -1 for AB and 1 for BA.
    /// </summary>
    public enum RoadDirection
    {
        Bidirectional = 0,
        AB = -1,
        BA = 1,
        Bothway = Bidirectional,
        // The road calculation searches from the destination back to the origin and names the
        // directions of that search: its Backward link is travelled from A to B.
        Forward = BA,
        Backward = AB
    }
}
