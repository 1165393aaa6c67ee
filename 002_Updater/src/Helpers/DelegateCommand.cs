/*
 * Wraps a delegate as a WPF ICommand, with an optional predicate that decides whether the command
 * may run.
 */
using System;
using System.Windows.Input;

namespace Updater.Helpers;

public class DelegateCommand : ICommand
{
    /// <summary>
    /// Forwarding to CommandManager.RequerySuggested makes WPF re-query CanExecute on its own input
    /// and focus triggers; the class has no method of its own to raise the event.
    /// </summary>
    public event EventHandler CanExecuteChanged
    {
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    private readonly Action<object> _execute;
    private readonly Predicate<object> _canExecute;

    public DelegateCommand(Action<object> execute) : this(execute, null)
    {
    }

    public DelegateCommand(Action<object> execute,
                           Predicate<object> canExecute)
    {
        _execute = execute ?? throw new System.ArgumentNullException(nameof(execute));
        _canExecute = canExecute;
    }

    public bool CanExecute(object parameter)
    {
        // A null predicate means the command is always executable.
        return _canExecute == null || _canExecute(parameter);
    }

    public void Execute(object parameter)
    {
        _execute(parameter);
    }
}
