namespace Privora.IO.Contract.GMLRoad
{
    /// <summary>
    /// Implicit zero-based values; NoEntry is the default, and inserting members shifts later
    /// values.
    /// </summary>
    public enum Instruction
    {
        NoEntry,
        OneWay,
        AccessProhibitedTo,
        MandatoryTurn,
        NoTurn,
        ComplexNoTurn,
        ComplexMandatoryTurn,
        AccessLimitedTo,
        NoPedestrians,
        LeftTurn,
        RightTurn,
        // Names the readers and the road calculation use for the values above: the ITN and OS
        // Highways single-link instructions (No Entry, One Way), the two-link turns (Mandatory
        // Turn, No Turn) and the calculation's turn bans.
        prohibited = NoEntry,
        turnLeft = NoEntry,
        compulsory = OneWay,
        turnRight = OneWay,
        onlyleft = MandatoryTurn,
        arriveLeft = MandatoryTurn,
        onlyright = NoTurn,
        arriveRight = NoTurn,
        DoNotTurnLeft = NoTurn,
        DoNotTurnRight = ComplexNoTurn,
        GoForward = MandatoryTurn,
        GoForwardOrOnlyTurn = ComplexMandatoryTurn,
        DoNotTurnBack = RightTurn + 1,
        DoNotTurnAround
    }
}
