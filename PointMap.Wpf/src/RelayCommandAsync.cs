/*
 * Two ICommand implementations that run an asynchronous delegate: one passes the command parameter
 * cast to T, and one ignores the parameter. Execute checks CanExecute first and then awaits the
 * delegate. CanExecute returns true when no predicate was given. Handlers attached to
 * CanExecuteChanged are forwarded to CommandManager.RequerySuggested and also held in a local
 * delegate field. RaiseCanExecuteChanged asks WPF to requery.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace PointMap.Wpf;
public class RelayCommandAsync<T> : ICommand
{

    private readonly Func<T, Task> _execute;

    private readonly Func<T, bool>? _canExecute;

    /// <summary>
    /// Strong copy of every handler added; CommandManager.RequerySuggested keeps its handlers only
    /// weakly, so this field keeps them alive as long as the command lives.
    /// </summary>
    private EventHandler? _requerySuggestedLocal;

    public RelayCommandAsync(

        Func<T, Task> execute) : this(execute, null)

    {

    }

    public RelayCommandAsync(Func<T, Task> execute, Func<T, bool>? canExecute)

    {

        // A null execute delegate fails at construction rather than at the first Execute.
        _execute = execute ??

            throw new ArgumentNullException(nameof(execute));

        _canExecute = canExecute;

    }

    /// <summary>
    /// The parameter is cast straight to T: a parameter of another type throws
    /// InvalidCastException, and null throws when T is a non-nullable value type.
    /// </summary>
    public bool CanExecute(object parameter) =>

        _canExecute == null || _canExecute((T)parameter);

    /// <summary>
    /// Declared async void because ICommand.Execute must return void, so callers cannot await it;
    /// an exception from the task is rethrown on the captured synchronization context. A second
    /// Execute while one is still awaiting starts another run.
    /// </summary>
    public async void Execute(object parameter)

    {

        if (CanExecute(parameter))
        {

            await _execute((T)parameter);

        }

    }

    /// <summary>
    /// Invalidates the state of every command, not just this one; WPF then raises RequerySuggested,
    /// which reaches handlers added through CanExecuteChanged.
    /// </summary>
    public void RaiseCanExecuteChanged()

    {

        CommandManager.InvalidateRequerySuggested();

    }
    public event EventHandler? CanExecuteChanged

    {

        add
        {

            // Without a predicate CanExecute never changes, so handlers are neither stored nor
            // forwarded.
            if (_canExecute != null)

            {

                EventHandler? handler2;

                var canExecuteChangedHandler = _requerySuggestedLocal;

                // Lock-free add: build the combined delegate from the value read, store it only if
                // the field still holds that value, and retry otherwise, so concurrent adds and
                // removes never lose a handler.
                do

                {

                    handler2 = canExecuteChangedHandler;

                    var handler3 = (EventHandler?)Delegate.Combine(handler2, value);

                    canExecuteChangedHandler =

                        System.Threading.Interlocked.CompareExchange(ref _requerySuggestedLocal, handler3, handler2);

                } while (canExecuteChangedHandler != handler2);

                // Forwarding to RequerySuggested is what actually raises the handler; the local
                // field only holds it.
                CommandManager.RequerySuggested += value;

            }

        }

        remove
        {

            if (_canExecute != null)

            {

                EventHandler? handler2;

                var canExecuteChangedHandler = _requerySuggestedLocal;

                do

                {

                    handler2 = canExecuteChangedHandler;

                    // Delegate.Remove drops the last matching occurrence and leaves the list
                    // unchanged when value is absent.
                    var handler3 = (EventHandler?)Delegate.Remove(handler2, value);

                    canExecuteChangedHandler =

                        System.Threading.Interlocked.CompareExchange(ref _requerySuggestedLocal, handler3, handler2);

                } while (canExecuteChangedHandler != handler2);

                CommandManager.RequerySuggested -= value;

            }

        }

    }

}

/// <summary>
/// A Async command whose sole purpose is to relay its functionality to other
///objects by invoking delegates. The default return value for the /// CanExecute method is 'true'. This class does not allow you to accept
///command parameters in the Execute and CanExecute callback methods.
/// </summary>
public class RelayCommandAsync: ICommand
{

    /// <summary>
    /// Same design as the generic command, but the delegates take no arguments and the Execute and
    /// CanExecute parameters are ignored.
    /// </summary>
    private readonly Func<Task> _execute;

    private readonly Func<bool>? _canExecute;

    private EventHandler? _requerySuggestedLocal;

    public RelayCommandAsync(

        Func<Task> execute) 
        : this(execute, null)
    {

    }

    public RelayCommandAsync(Func<Task> execute, Func<bool>? canExecute)
    {

        _execute = execute ??
            throw new ArgumentNullException(nameof(execute));

        _canExecute = canExecute;

    }

    public bool CanExecute(object parameter) => _canExecute == null || _canExecute();

    public async void Execute(object parameter)
    {

        if (CanExecute(parameter))
        {

            await _execute();

        }

    }

    public void RaiseCanExecuteChanged()
    {
        CommandManager.InvalidateRequerySuggested();

    }

    /// <summary>
    /// Same store-and-forward scheme as the generic class's event, with the same lock-free retry
    /// loops.
    /// </summary>
    public event EventHandler? CanExecuteChanged
    {

        add
        {

            if(_canExecute != null)
            {
                EventHandler? handler2;

                var canExecuteChangedHandler = _requerySuggestedLocal;

                do
                {

                    handler2 = canExecuteChangedHandler;

                    var handler3 = (EventHandler?)Delegate.Combine(handler2, value);

                    canExecuteChangedHandler =

                        System.Threading.Interlocked.CompareExchange(ref _requerySuggestedLocal, handler3, handler2);

                } while (canExecuteChangedHandler != handler2);

                CommandManager.RequerySuggested += value;

            }

        }

        remove
        {

            if (_canExecute != null)

            {

                EventHandler? handler2;

                var canExecuteChangedHandler = _requerySuggestedLocal;

                do

                {

                    handler2 = canExecuteChangedHandler;

                    var handler3 = (EventHandler?)Delegate.Remove(handler2, value);

                    canExecuteChangedHandler =

                        System.Threading.Interlocked.CompareExchange(ref _requerySuggestedLocal, handler3, handler2);

                } while (canExecuteChangedHandler != handler2);

                CommandManager.RequerySuggested -= value;

            }

        }
    }

}
