using System;
using System.Linq;
using FluentValidation.Results;

namespace Core.Contract.RequirementsChecker.Operations
{
    public enum OperationState
    {
        None,
        Started,
        InProgress,
        Completed,
        Cancelled,
        Failed,
        InvalidInput
    }

    /// <summary>
    /// Where an operation stands: its state, its last message and how far it has come. Each Report
    /// method updates it, hands it to the callback and returns it.
    /// </summary>
    public class OperationProgress
    {
        public OperationProgress(double totalProgress, double currentProgress, string message)
        {
            TotalProgress = totalProgress;
            CurrentProgress = currentProgress;
            RawMessage = message;
        }

        public double TotalProgress { get; private set; }

        public double CurrentProgress { get; private set; }

        public OperationState State { get; private set; }

        /// <summary>
        /// The message as it was reported.
        /// </summary>
        public string RawMessage { get; private set; }

        /// <summary>
        /// The message with how far the operation has come, for example "[50%] Unzipping 'a.txt'".
        /// </summary>
        public string Message => $"[{(TotalProgress > 0 ? CurrentProgress * 100 / TotalProgress : 0):0}%] {RawMessage}";

        public bool Completed => State == OperationState.Completed;

        public Exception FailureException { get; private set; }

        private OperationProgress Report(OperationState state, string message, Action<OperationProgress> callback,
                                         Exception failureException = null)
        {
            State = state;
            RawMessage = message;
            FailureException = failureException;
            callback?.Invoke(this);
            return this;
        }

        public OperationProgress ReportStarted(double totalProgress, string message, Action<OperationProgress> callback)
        {
            TotalProgress = totalProgress;
            CurrentProgress = 0;
            return Report(OperationState.Started, message, callback);
        }

        /// <summary>
        /// One step further, up to the total.
        /// </summary>
        public OperationProgress ReportProgress(string message, Action<OperationProgress> callback)
        {
            CurrentProgress = Math.Min(CurrentProgress + 1, TotalProgress);
            return Report(OperationState.InProgress, message, callback);
        }

        public OperationProgress ReportProgress(double totalProgress, double currentProgress, string message,
                                                Action<OperationProgress> callback)
        {
            // A download's progress events are raised on the thread pool and can come after its
            // completion: they no longer change a completed operation.
            if (Completed)
                return this;
            TotalProgress = totalProgress;
            CurrentProgress = currentProgress;
            return Report(OperationState.InProgress, message, callback);
        }

        public OperationProgress ReportCompleted(string message, Action<OperationProgress> callback)
        {
            CurrentProgress = TotalProgress;
            return Report(OperationState.Completed, message, callback);
        }

        public OperationProgress ReportException(Exception failureException, Action<OperationProgress> callback) =>
            Report(OperationState.Failed, failureException.Message, callback, failureException);

        public OperationProgress ReportException(Exception failureException, string message, Action<OperationProgress> callback) =>
            Report(OperationState.Failed, message, callback, failureException);

        public OperationProgress ReportInternalFailureOccurred(string message, Action<OperationProgress> callback) =>
            Report(OperationState.Failed, message, callback);

        public OperationProgress ReportInvalidInput(ValidationResult validationResult, Action<OperationProgress> callback) =>
            Report(OperationState.InvalidInput, string.Join(" ", validationResult.Errors.Select(x => x.ErrorMessage)), callback);

        public OperationProgress ReportCancellationRequested(Action<OperationProgress> callback) =>
            Report(OperationState.Cancelled, "Cancellation requested by the user.", callback);
    }
}
