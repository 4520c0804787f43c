namespace Core.Contract.Mailing
{
    /// <summary>
    /// What the user tells support: who sends it, from which company, and the comment.
    /// </summary>
    public class Feedback
    {
        public string SenderEmail { get; set; }

        public string CompanyName { get; set; }

        public string Comment { get; set; }
    }
}
