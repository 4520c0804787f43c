/*
 * Drives the feedback window: the constructor pairs a new view with this model, resolves the
 * mailing service and prefills the comment. The create-ticket command checks the sender address
 * and the comment, then has the mailing service write a message file beside the log archive, with
 * that archive attached. Busy and Free bracket the work so the command stays disabled meanwhile.
 * Closing the window clears the feedback, and a fresh view is set for the next showing.
 */
using Core.Contract.Error;
using Core.Contract.Mailing;
using Core.Contract.RequirementsChecker;
using Prism.Commands;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Mail;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace GARLELIO.RequirementsInstaller
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Using multiple Core services/classes is necessary")]
    public class FeedbackViewModel : ViewModelBase
    {
        private Feedback _feedback;
        public IMailingService MailingService { get; private set; }

        public FeedbackViewModel(string logZipFilePath, string comment) : base(new FeedbackView())
        {
            SetViewDataContext(this);
            MailingService = DependencyInjectionService.Resolve<IMailingService>();

            LogZipFilePath = logZipFilePath;
            Feedback = new Feedback() { Comment = comment };
        }

        /// <summary>
        /// Enabled only while not busy, and re-evaluated whenever IsBusy or Feedback changes.
        /// </summary>
        public ICommand CreateTicketCommand => new DelegateCommand(OnCreateTicketCommandExecuted, () => !IsBusy)
                .ObservesProperty(() => IsBusy)
                .ObservesProperty(() => Feedback);

        public Feedback Feedback
        {
            get { return _feedback; }
            set { SetProperty(ref _feedback, value); }
        }

        public string LogZipFilePath { get; set; }

        protected override void OnViewClosed()
        {
            base.OnViewClosed();
            Feedback = new Feedback();
        }

        protected override async Task OnViewLoaded()
        {
            await base.OnViewLoaded();
            (View as FeedbackView)?.SenderTextBox.Focus();
        }

        protected override void RegisterViewWhenClosed()
        {
            SetView(new FeedbackView());
        }

        private void OnCreateTicketCommandExecuted()
        {
            Busy();

            // MailAddress throws for a null, empty or malformed sender, and any such exception
            // lands in the catch.
            try
            {
                new MailAddress(Feedback.SenderEmail);
            }
            catch
            {
                MessageBox.Show("'Sender email' is not a valid email address.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                Free();
                return;
            }

            if (string.IsNullOrWhiteSpace(Feedback.Comment))
            {
                DisplayMessageService.ShowMessage("'Comments' cannot be empty.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                Free();
                return;
            }

            // For a log archive at C:\Logs\run.zip, the message goes to C:\Logs\MailFile.eml.
            var resultFilePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(LogZipFilePath), "MailFile.eml");

            // Clears any message file left by an earlier send.
            FileService.Delete(resultFilePath);

            MailingService.Send(Feedback, resultFilePath, new System.Net.Mail.Attachment(LogZipFilePath));

            Free();
        }
    }
}
