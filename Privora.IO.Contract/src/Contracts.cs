/*
 * Declares the shared enumerations and one merge interface of the contract namespace. Enum members
 * without explicit values are numbered from 0 in declaration order. Reordering or inserting a
 * member therefore changes the numbers of the later members wherever those numbers are stored.
 * Several enums give extra names to an earlier member, so the two names share one value and
 * compare equal. DaysOfWeek is the one [Flags] enum here, and the Lite classes test its bits to
 * produce their "1"/"0" day columns.
 */
namespace Privora.IO.Contract
{
    public enum STEP_FREE_ACCESS_NEEDED
    {
        preferred,
        essential,
        no_preference
    }

    public enum Activity
    {
        pickUp,
        setDown,
        pickUpAndSetDown,
        hailAndRideStart,
        hailAndRideEnd,
        pass
    }


    public enum CIFQEOperationCode
    {
        Operate,
        NotOperate
    }


    public enum CIFLineTypeFamily
    {
        QS,
        QL,
        QV,
        QD,
        QY,
        QX,
        ZS,
        ZT,
        ZJ,
        UnknownFamily
    }


    public enum ATOCCIFLineTypeFamily
    {
        QS,
        UnknownFamily
    }

    public enum FloorTypes
    {
        HF,
        LF,
        None
    }


    public enum AssistanceAvailability
    {
        available,
        availableAtCertainTimes,
        availableIfBooked,
        none,
        unknown
    }

    public enum AssistanceNeeded
    {
        levelAccess,
        rampRequired,
        hoistRequired,
        unknown
    }


    public enum CifExtensionLoadStage
    {
        TimeLoad,
        FareLoad
    }

    public enum CIFTimingPointIndicator
    {
        T1,
        T0
    }


    public enum CIFFareStageIndicator
    {
        F1,
        F0
    }

    public enum CiftoTXCConvertStage
    {
        StopPoints,
        Operators,
        RouteLinks,
        JourneyPatterns,
        JourneyPatternTimingLinks,
        Services,
        VehicleJourneys,
        ServicedOrganisations
    }


    public enum CIFDirection
    {
        I,
        O,
        C,
        U,
        N,
        E,
        W,
        S,
        A,
        R
    }

    public enum CIFBankHolidayType
    {
        A,
        B,
        X,
        Blank
    }


    public enum CIFActivity
    {
        B,
        P,
        S,
        N
    }

    /// <summary>
    /// QS is 0 and each later member is one higher. Adding a member in the middle shifts every
    /// value after it.
    /// </summary>
    public enum CIFLineType
    {
        QS,
        QE,
        QN,
        QO,
        QI,
        QT,
        QR,
        QL,
        QB,
        QA,
        QC,
        QP,
        QQ,
        QG,
        QJ,
        QW,
        QV,
        QD,
        QH,
        QX,
        QY,
        Uk,
        AT,
        GS,
        GR,
        GP,
        GE,
        GL,
        ZL,
        ZD,
        ZA,
        ZM,
        ZS,
        ZJ,
        ZE,
        ZU,
        ZN,
        ZT,
        ZP
    }

    public enum CIFAssociationType
    {
        J,
        S,
        B,
        G,
        C
    }

    /// <summary>
    /// The aliases share values: Jet and UseJet equal Jet4 (0); ADO, UseOLEDB and OleDb equal Ace12
    /// (1); ProxyOLEDB and UseOLEDBProxy equal Proxy (2). A switch cannot have an alias and its
    /// target as separate case labels, and ToString on such a value may return either name.
    /// </summary>
    public enum AccessReaderEngine
    {
        Jet4,
        Ace12,
        Proxy,
        Jet = Jet4,
        UseJet = Jet4,
        ADO = Ace12,
        UseOLEDB = Ace12,
        OleDb = Ace12,
        ProxyOLEDB = Proxy,
        UseOLEDBProxy = Proxy
    }

    public enum AdditionalQsFiles
    {
        StopsInCluster
    }

    public enum ATOCCIFLineType
    {
        BS,
        LO,
        LI,
        LT,
        UK,
        BX
    }

    /// <summary>
    /// T is contravariant, so an IMergeable&lt;Base&gt; can be used where an
    /// IMergeable&lt;Derived&gt; is expected.
    /// </summary>
    public interface IMergeable<in T>
    {
        void Merge(T second);
    }


    public enum AssociationType
    {
        GuaranteedConnection
    }

    public enum HolidayMondays
    {
        GoodFriday,
        HolidayMondays,
        EasterMonday,
        MayDay,
        SpringBank,
        AugustBankHolidayScotland,
        LateSummerHolidayNotScotland,
        ChristmasDay,
        BoxingDay,
        NewYearsDayHoliday,
        NewYearsDay
    }

    /// <summary>
    /// Each later name aliases the value above it: Disabled is 0 like None, BestDropOffTime is 1,
    /// HighestDropOffTime is 2 and AverageDropOffTime is 3.
    /// </summary>
    public enum DRTRouteTreatAllStatus
    {
        None,
        Minimum,
        Maximum,
        Average,
        Disabled = None,
        BestDropOffTime = Minimum,
        HighestDropOffTime = Maximum,
        AverageDropOffTime = Average
    }

    /// <summary>
    /// Each day has its own bit, and each value equals 1 &lt;&lt; (int)System.DayOfWeek for that
    /// day. For example, Wednesday is 1 &lt;&lt; 3 = 8. Because the bits do not overlap, days can
    /// be combined with | and tested with HasFlag.
    /// </summary>
    [System.Flags]
    // ReSharper disable once InconsistentNaming
    public enum DaysOfWeek
    {
        None = 0,
        Sunday = 1,
        Monday = 2,
        Tuesday = 4,
        Wednesday = 8,
        Thursday = 16,
        Friday = 32,
        Saturday = 64,
        /// <summary>
        /// The combined values are Weekend 65, MondayToFriday 62, MondayToSaturday 126 and
        /// MondayToSunday 127. HasFlag(MondayToFriday) is true only when all five weekday bits are
        /// set.
        /// </summary>
        Weekend = Sunday | Saturday,
        MondayToFriday = Monday | Tuesday | Wednesday | Thursday | Friday,
        MondayToSaturday = MondayToFriday | Saturday,
        MondayToSunday = MondayToSaturday | Sunday
    }

}
