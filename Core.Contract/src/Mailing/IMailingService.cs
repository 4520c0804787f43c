using System.Net.Mail;

namespace Core.Contract.Mailing
{
    public interface IMailingService
    {
        /// <summary>
        /// Writes the feedback as an unsent mail to support at filePath and opens it.
        /// </summary>
        void Send(Feedback feedback, string filePath, params Attachment[] attachments);
    }
}
