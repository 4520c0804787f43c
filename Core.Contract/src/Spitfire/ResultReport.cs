namespace Core.Contract.Spitfire
{
    /// <summary>
    /// The head of a job's result report.
    /// </summary>
    public class ResultReport
    {
        public int ResultHeaderId { get; set; }

        public string Name { get; set; }

        public string OriginHeaderName { get; set; }

        public string DestinationHeaderName { get; set; }
    }

    /// <summary>
    /// One origin-destination value of a job, as read from the database.
    /// </summary>
    public class ResultReportContract
    {
        public int OriginId { get; set; }

        public int DestinationId { get; set; }

        public double? Value { get; set; }
    }

    /// <summary>
    /// One line of a result report page.
    /// </summary>
    public class ResultReportItem
    {
        public int OriginId { get; set; }

        public int DestinationId { get; set; }

        public double? Value { get; set; }
    }
}
