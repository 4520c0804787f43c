namespace Core.Contract.Enumeration
{
    /// <summary>
    /// A job's state, stored as its number in ResultHeader.Status.
    /// </summary>
    public enum DomainStatus
    {
        Created,
        Running,
        Completed,
        Failed
    }

    /// <summary>
    /// Stored by name in ResultHeader.AccessibilityType.
    /// </summary>
    public enum AccessibilityType
    {
        Road,
        PublicTransport,
        Combined,
        CrowFlies
    }

    /// <summary>
    /// Stored by name in ResultHeader.CalculationType for jobs that are not public transport.
    /// </summary>
    public enum CalculationType
    {
        DistanceCatchment,
        TimeCatchment
    }

    /// <summary>
    /// Stored by name in ResultHeader.CalculationType for public-transport jobs.
    /// </summary>
    public enum RaptorCalculationType
    {
        ArriveByRaptor,
        DepartAtRaptor
    }

    /// <summary>
    /// Stored by name in ResultHeader.CalculationMode.
    /// </summary>
    public enum CalculationMode
    {
        Matrix,
        Output
    }

    public enum SpeedUnit
    {
        Kilometre,
        Mile
    }
}
