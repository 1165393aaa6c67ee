/*
 * Wraps an async delegate as a WPF ICommand whose CanExecute is re-queried whenever CommandManager
 * suggests it; with no predicate the command is always enabled.
 */
using System.Windows.Input;

namespace WebCrawler.Helpers
{
    public class DelegateCommandAsync : ICommand
    {
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        private readonly Func<object, Task> _execute;
        private readonly Predicate<object> _canExecute;

        public DelegateCommandAsync(Func<object, Task> execute, Predicate<object> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        /// <summary>
        /// async void: Execute returns at the first await, and an exception from the delegate is
        /// raised on the caller's synchronization context instead of being returned.
        /// </summary>
        public async void Execute(object parameter)
        {
            await _execute(parameter);
        }
    }
}
