/*
 * Holds the shared services and the reporting helpers that operation services inherit. Each Report
 * method hands one private OperationProgress a callback that, when run, appends a tagged line with
 * caller details to History and then passes the progress to ProgressChangedCommand if one is set.
 * Callers store the OperationProgress each helper returns in their own results. EnsureInputBeValid
 * turns a null input into a failed validation result, so callers can feed any outcome straight to
 * ReportInvalidInput.
 */
using Core.Common;
using Core.Common.Validators;
using Core.Contract.Data.IO;
using Core.Contract.DependencyInjection;
using Core.Contract.RequirementsChecker.Operations;
using FluentValidation.Results;
using Prism.Commands;
using Prism.Mvvm;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Core.Service.RequirementsChecker.Operations
{
    public class OperationBase : BindableBase, IOperationBase
    {
        public OperationBase()
        {
            // The other three services are resolved through DependencyInjectionService, so it must
            // be assigned first.
            DependencyInjectionService = AutofacDependencyInjector.ResolveService<IDependencyInjectionService>();
            // Every Report method reports through this one instance, starting at zero total and
            // zero current progress with an empty message.
            Progress = new OperationProgress(0, 0, "");
            EnvironmentService = DependencyInjectionService.Resolve<Core.Contract.IEnvironmentService>();
            FileService = DependencyInjectionService.Resolve<IFileService>();
            DirectoryService = DependencyInjectionService.Resolve<IDirectoryService>();
            History = new List<string>();
        }

        protected IDependencyInjectionService DependencyInjectionService { get; }
        protected IFileService FileService { get; set; }
        protected IDirectoryService DirectoryService { get; set; }

        private OperationProgress Progress { get; }
        public Core.Contract.IEnvironmentService EnvironmentService { get; set; }
        /// <summary>
        /// Optional sink for each report; while it is null, reports only reach History.
        /// </summary>
        public DelegateCommand<OperationProgress> ProgressChangedCommand { get; set; }
        public List<string> History { get; }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// A null input skips the validator and returns a result with one failure on "input", so
        /// IsValid is false and the caller takes its invalid-input branch.
        /// </summary>
        protected static ValidationResult EnsureInputBeValid<TInput>(TInput input, ValidatorBase<TInput> validator)
           where TInput : OperationInput
        {
            if (input != null)
            {
                return validator.Validate(input);
            }
            else
            {
                ValidationResult validationResult = new ValidationResult();
                validationResult.Errors.Add(new ValidationFailure("input", "input is null and not provided."));
                return validationResult;
            }
        }

        /// <summary>
        /// Level tags that open each History line: WARN for cancellation, COMPLETED for completion,
        /// FATAL for the exception overload that takes a message, INF for start and progress, ERR
        /// for the remaining failures.
        /// </summary>
        private const string ERR = "ERR";
        private const string FATAL = "FATAL";
        private const string WARN = "WARN";
        private const string INF = "INF";
        private const string COMPLETED = "COMPLETED";
        /// <summary>
        /// The caller parameters are filled in at the call site by the caller-info attributes, so
        /// callers pass nothing and the History line names their own file, member and line.
        /// </summary>
        protected OperationProgress ReportCancellationRequested(
            [CallerMemberName] string callerName = null,
            [CallerFilePath] string callerFilePath = null,
            [CallerLineNumber] int callerLineNumber = 0)
        {
            return Progress.ReportCancellationRequested(progress =>
            {
                // The line joins the caller's full file path and member name with a dot, for
                // example "…DownloadFileService.cs.DownloadAsync".
                History.Add($"{WARN} - Cancellation Requested by the user" +
                $" -> '{callerFilePath}.{callerName}' at line {callerLineNumber}");
                ProgressChangedCommand?.Execute(progress);
            });
        }

        protected OperationProgress ReportCompleted(
            string message,
            [CallerMemberName] string callerName = null,
            [CallerFilePath] string callerFilePath = null,
            [CallerLineNumber] int callerLineNumber = 0)
        {
            return Progress.ReportCompleted(message, progress =>
            {
                History.Add($"{COMPLETED} - {message}" +
                $" -> '{callerFilePath}.{callerName}' at line {callerLineNumber}");
                ProgressChangedCommand?.Execute(progress);
            });
        }

        protected OperationProgress ReportException(
            System.Exception failureException,
            [CallerMemberName] string callerName = null,
            [CallerFilePath] string callerFilePath = null,
            [CallerLineNumber] int callerLineNumber = 0)
        {
            return Progress.ReportException(failureException, progress =>
            {
                // The exception text comes from the GetString extension on the exception.
                History.Add($"{ERR} - {failureException.GetString()}" +
                $" -> '{callerFilePath}.{callerName}' at line {callerLineNumber}");
                ProgressChangedCommand?.Execute(progress);
            });
        }

        protected OperationProgress ReportException(
            System.Exception failureException,
            string message,
            [CallerMemberName] string callerName = null,
            [CallerFilePath] string callerFilePath = null,
            [CallerLineNumber] int callerLineNumber = 0)
        {
            return Progress.ReportException(failureException, message, progress =>
            {
                // The caller's message comes first and the exception text follows after "||".
                History.Add($"{FATAL} - {message} || {failureException.GetString()}" +
                $" -> '{callerFilePath}.{callerName}' at line {callerLineNumber}");
                ProgressChangedCommand?.Execute(progress);
            });
        }

        protected OperationProgress ReportInternalFailureOccurred(
            string message,
            [CallerMemberName] string callerName = null,
            [CallerFilePath] string callerFilePath = null,
            [CallerLineNumber] int callerLineNumber = 0)
        {
            return Progress.ReportInternalFailureOccurred(message, progress =>
            {
                History.Add($"{ERR} - {message}" +
                $" -> '{callerFilePath}.{callerName}' at line {callerLineNumber}");
                ProgressChangedCommand?.Execute(progress);
            });
        }

        protected OperationProgress ReportInvalidInput(
            ValidationResult inputValidationResult,
            [CallerMemberName] string callerName = null,
            [CallerFilePath] string callerFilePath = null,
            [CallerLineNumber] int callerLineNumber = 0)
        {
            return Progress.ReportInvalidInput(inputValidationResult, progress =>
            {
                // Each error message is followed by "||", so errors "Path missing" and "Link
                // empty" become "ERR - Path missing||Link empty|| -> '…' at line N".
                History.Add($"{ERR} - {string.Concat(inputValidationResult.Errors.Select(x => x.ErrorMessage + "||"))}" +
                $" -> '{callerFilePath}.{callerName}' at line {callerLineNumber}");
                ProgressChangedCommand?.Execute(progress);
            });
        }

        /// <summary>
        /// This overload records a message with no progress numbers, unlike the overload below.
        /// </summary>
        protected OperationProgress ReportProgress(
            string message,
            [CallerMemberName] string callerName = null,
            [CallerFilePath] string callerFilePath = null,
            [CallerLineNumber] int callerLineNumber = 0)
        {
            return Progress.ReportProgress(message, progress =>
            {
                History.Add($"{INF} - {message}" +
                $" -> '{callerFilePath}.{callerName}' at line {callerLineNumber}");
                ProgressChangedCommand?.Execute(progress);
            });
        }

        protected OperationProgress ReportProgress(
            double totalProgress,
            double currentProgress,
            string message,
            [CallerMemberName] string callerName = null,
            [CallerFilePath] string callerFilePath = null,
            [CallerLineNumber] int callerLineNumber = 0)
        {
            return Progress.ReportProgress(totalProgress, currentProgress, message, progress =>
            {
                // Current and total are written in angle brackets; a download at 45 percent logs
                // "INF - Downloading file... <45|100> -> '…DownloadAsync' at line N".
                History.Add($"{INF} - {message} <{currentProgress}|{totalProgress}>" +
                $" -> '{callerFilePath}.{callerName}' at line {callerLineNumber}");
                ProgressChangedCommand?.Execute(progress);
            });
        }

        protected OperationProgress ReportStarted(
            double totalProgress,
            string message,
            [CallerMemberName] string callerName = null,
            [CallerFilePath] string callerFilePath = null,
            [CallerLineNumber] int callerLineNumber = 0)
        {
            return Progress.ReportStarted(totalProgress, message, progress =>
            {
                // Only the total is logged at start, for example "INF - Checking internet
                // connection... <1>".
                History.Add($"{INF} - {message} <{totalProgress}>" +
                $" -> '{callerFilePath}.{callerName}' at line {callerLineNumber}");
                ProgressChangedCommand?.Execute(progress);
            });
        }

        /// <summary>
        /// Records another service's progress into this History without caller details; a later
        /// History.Clear at the start of an operation removes these entries too.
        /// </summary>
        public void LogServiceHistory(string serviceName, OperationProgress log)
        {
            var item = $"{log.State} - {serviceName} -> '{log.Message}' " +
                $"{(log.FailureException != null ? "||>" + log.FailureException.GetString() : "")}";
            History.Add(item);
        }
    }
}
