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
        GoForward = NoTurn,
        GoForwardOrOnlyTurn = ComplexNoTurn,
        DoNotTurnLeft = MandatoryTurn,
        DoNotTurnRight = ComplexMandatoryTurn,
        DoNotTurnBack = LeftTurn,
        DoNotTurnAround = RightTurn
    }
}
