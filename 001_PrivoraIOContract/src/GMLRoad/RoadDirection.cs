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
        Forward = AB,
        Backward = BA
    }
}
