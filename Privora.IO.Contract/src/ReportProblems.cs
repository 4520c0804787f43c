using System;

namespace Privora.IO.Contract
{
    /// <summary>Base of the problems an import or check reports.</summary>
    public class ReportProblem : Exception
    {
    }

    /// <summary>A journey whose days of operation do not match the week days it covers.</summary>
    public class InconsistencyBetweenWeekdaysAndDaysofWorking : ReportProblem
    {
        public string Operator { get; set; }
        public string Id { get; set; }
        public string RawLine { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
    }

    /// <summary>A stop reached earlier than the stop before it.</summary>
    public class BackwardTiming : ReportProblem
    {
        public string Operator { get; set; }
        public string RouteNumberId { get; set; }
        public string RouteDirection { get; set; }
        public string JourneyId { get; set; }
        public string StopOrder { get; set; }
        public string FromStopLine { get; set; }
        public string FromStop { get; set; }
        public DateTime FromTime { get; set; }
        public string ToStopLine { get; set; }
        public string ToStop { get; set; }
        public DateTime ToTime { get; set; }
        public int RunTime { get; set; }
    }

    /// <summary>A journey header whose dates of operation are not valid.</summary>
    public class DateProblem : ReportProblem
    {
        public string Operator { get; set; }
        public string Id { get; set; }
        public string RawLine { get; set; }
        public string Start { get; set; }
        public string End { get; set; }
    }

    /// <summary>A stop code used by a journey but missing from NaPTAN.</summary>
    public class MissedNaptan : ReportProblem
    {
        public string NaptanCode { get; set; }
    }
}
