/*
 * Wraps an async delegate as a WPF ICommand. Execute, the ICommand entry point, awaits
 * ExecuteAsync, which checks CanExecute first, so a run started from code obeys the same guard.
 * CanExecuteChanged is tied to CommandManager.RequerySuggested, so the guard is read again when
 * WPF re-queries its commands.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Onboard.UI.Lib.Commands
{
    /// <summary>
    /// A command that runs an asynchronous delegate, and only while it can execute.
    /// </summary>
    public class DelegateAsyncCommand : ICommand
    {
        private readonly Func<Task> _execute;
        private readonly Func<bool> _canExecute;

        public DelegateAsyncCommand(Func<Task> execute, Func<bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // A null predicate means the command can always run.
            return _canExecute == null || _canExecute();
        }

        /// <summary>
        /// Async void because ICommand.Execute returns void. An exception from the delegate is
        /// raised on the captured context instead of reaching the caller.
        /// </summary>
        public async void Execute(object parameter)
        {
            await ExecuteAsync();
        }

        public async Task ExecuteAsync()
        {
            if (CanExecute(null))
            {
                await _execute();
            }
        }
    }
}
