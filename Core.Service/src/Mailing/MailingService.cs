/*
 * Builds a support message from a Feedback object, saves it as an .eml file at the path the caller
 * gives, then opens that file with the shell. Save can write an "X-Unsent: 1" header line first.
 * It then lets SmtpClient's pickup-directory delivery write the message into a new temporary
 * folder, and copies that one file in after the header. The temporary folder is deleted whether or
 * not the send and copy succeed.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using Core.Contract.Mailing;
using Core.Contract.RequirementsChecker;

namespace Core.Service.Mailing
{
    public class MailingService : IMailingService
    {
        /// <summary>
        /// Writes the message as a .eml file through the framework's pickup-directory delivery, since
        /// System.Net.Mail has no public way to save a message to a given file.
        /// </summary>
        private void Save(MailMessage message, string filename, bool addUnsentHeader = true)
        {
            using (var filestream = File.Open(filename, FileMode.Create))
            {
                // add unsent header
                if (addUnsentHeader)
                {
                    // Write(byte[]) adds no length prefix, so the file starts with the header text
                    // itself. The writer is not disposed, because disposing it would close
                    // filestream before the message is copied in.
                    var binaryWriter =
                        new BinaryWriter(filestream);
                    binaryWriter.Write(Encoding.UTF8.GetBytes("X-Unsent: 1" + Environment.NewLine));
                }

                // The framework's pickup-directory delivery writes the message, with its envelope
                // headers, as an .eml file into a folder of its own; that file follows the header.
                var pickupDirectory = Directory.CreateTempSubdirectory("mail").FullName;
                try
                {
                    using (var client = new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = pickupDirectory })
                    {
                        client.Send(message);
                    }

                    // Single() throws unless the folder holds exactly one file; the folder is new,
                    // so it holds only what Send just wrote.
                    using (var written = File.OpenRead(Directory.GetFiles(pickupDirectory).Single()))
                    {
                        written.CopyTo(filestream);
                    }
                }
                finally
                {
                    // The recursive delete runs in finally, so the temporary .eml goes even when
                    // Send or the copy throws.
                    Directory.Delete(pickupDirectory, true);
                }
            }
        }

        #region Implementation of IMailingService

        public void Send(Feedback feedback, string filePath, params Attachment[] attachments)
        {
            // The company is put into the body as it is, even when blank; only the subject swaps
            // in "Unknown".
            var body = "Name: " + feedback.SenderEmail 
                      + " " + Environment.NewLine 
                      + Environment.NewLine
                      + " Company: " + feedback.CompanyName 
                      + " " + Environment.NewLine
                      + Environment.NewLine
                      + " Comments: " + feedback.Comment + " " + Environment.NewLine;

            var subject = "GARLELIO Support mail by [" + feedback.SenderEmail 
                          + " from " + (string.IsNullOrWhiteSpace(feedback.CompanyName) ? "Unknown" : feedback.CompanyName)
                          + "]";

            var mailMessage = new MailMessage(feedback.SenderEmail, "support@helpdesk.example", subject, body);
 
            // With params, attachments is null only when a caller passes null explicitly; no
            // arguments give an empty array.
            if (attachments != null)
            {
                attachments.ToList().ForEach(attachment =>
                                                 {
                                                     mailMessage.Attachments.Add(attachment);
                                                 });
            }

            Save(mailMessage, filePath);
            // Save has returned by this point, so the file is complete. UseShellExecute makes the
            // shell open it in the program registered for its extension.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(filePath) { UseShellExecute = true });
        }

        #endregion  
    }
}
