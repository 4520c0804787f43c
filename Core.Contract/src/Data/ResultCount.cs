namespace GARLELIO.Services.Data
{
    /// <summary>
    /// The number of results of one job.
    /// </summary>
    public class ResultCount
    {
        public int Count { get; set; }

        public int ResultHeaderId { get; set; }
    }
}
