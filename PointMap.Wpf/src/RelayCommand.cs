using System;
using System.Windows.Input;

namespace PointMap.Wpf;

/// <summary>
/// A command whose sole purpose is to relay its functionality to other
/// objects by invoking delegates. The default return value for the
/// CanExecute method is 'true'.
/// </summary>
public class RelayCommand : ICommand
{
    #region Fields

    readonly Action<object> _execute;
    readonly Predicate<object> _canExecute;

    #endregion // Fields

    #region Constructors

    /// <summary>
    /// Creates a new command that can always execute.
    /// </summary>
    /// <param name="execute">The execution logic.</param>
    public RelayCommand(Action<object> execute) : this(execute, null) { }

    /// <summary>
    /// Creates a new command.
    /// </summary>
    /// <param name="execute">The execution logic.</param>
    /// <param name="canExecute">The execution status logic.</param>
    public RelayCommand(Action<object> execute, Predicate<object> canExecute)
    {
        // The execute delegate is required; only the predicate may be null.
        if (execute == null) throw new ArgumentNullException("execute");
        _execute = execute;
        _canExecute = canExecute;
    }
    #endregion // Constructors

    #region ICommand Members
    /// <summary>
    /// Without a predicate the command is always enabled.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);
    /// <summary>
    /// Forwards to CommandManager.RequerySuggested, so listeners are told to re-check whenever WPF
    /// requeries all commands. This class has no way to raise the event on its own.
    /// </summary>
    public event EventHandler CanExecuteChanged
    {
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    public void Execute(object parameter) => _execute(parameter);
    #endregion // ICommand Members
}
