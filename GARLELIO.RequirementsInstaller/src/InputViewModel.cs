/*
 * Drives the instance-name dialog. The constructor creates the InputView, binds itself as its data
 * context and wires the Cancel and OK commands. OK keeps the window open with ErrorMessage set
 * when the name is empty or the SQL Server service reports it as installed, and closes it
 * otherwise. Cancel clears the name, sets an error and closes.
 */
using System.Windows;
using System.Windows.Input;
using Core.Service;
using Prism.Commands;
using Core.Contract.DependencyInjection;
using Core.Contract.Data.Engines;

namespace GARLELIO.RequirementsInstaller
{
    /// <summary>
    /// The Input View Model to represent representation logic for the window
    /// </summary>
    public class InputViewModel : ViewModelBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public InputViewModel(string errorMessage) : base(new InputView())
        {
            // The view's bindings to InstanceName, ErrorMessage and the commands resolve against
            // this object.
            SetViewDataContext(this);

            // ErrorMessage starts with the caller's text and is overwritten by later validation
            // failures or Cancel.
            ErrorMessage = errorMessage;
            InstanceName = string.Empty;

            // Cancel empties InstanceName before closing, so a cancelled dialog leaves no name
            // behind.
            CancelCommand = new DelegateCommand(() =>
            {
                InstanceName = string.Empty;
                ErrorMessage = "Instance name is invalid. it's not chosen by user.";
                View?.Close();
            });

            OkCommand = new DelegateCommand(OnOkCommandExecuted);
        }

        /// <summary>
        /// InstanceName
        /// </summary>
        public string InstanceName
        {
            get => _instanceName;
            set => SetProperty(ref _instanceName, value);
        }

        /// <summary>
        /// ErrorMessage
        /// </summary>
        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        /// <summary>
        /// CancelCommand
        /// </summary>
        public ICommand CancelCommand { get; set; }

        /// <summary>
        /// Ok Command
        /// </summary>
        public ICommand OkCommand { get; set; }

        /// <summary>
        /// OkCommand Executed method
        /// </summary>
        private void OnOkCommandExecuted()
        {
            // The SQL Server service lives in its own lifetime scope, which the using block
            // disposes even on the early returns below. It is resolved before the empty-name
            // check.
            using (var disposableSqlServerService = DependencyInjectionService.ResolveWithLifetimeScope<ISqlServerService>())
            {
                if (string.IsNullOrEmpty(InstanceName))
                {
                    ErrorMessage = "Error: instance name could not be empty.";
                    return;
                }

                // A name that IsInstalled reports as taken is rejected, and the window stays open
                // for another try.
                if (disposableSqlServerService.Service.IsInstalled(InstanceName))
                {
                    ErrorMessage = "Error: instance name: '" + InstanceName + "' is already chosen by another installation, try another one.";
                    return;
                }

                // The window closes only after both checks pass, so closing through OK leaves a
                // non-empty name that is not reported as installed.
                View?.Close();
            }
        }

        private string _instanceName;
        private string _errorMessage;
    }
}
