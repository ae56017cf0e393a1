/*
 * Wraps a synchronous delegate and an optional predicate as an ICommand, both receiving the
 * command parameter.
 */
using System;
using System.Windows.Input;

namespace Onboard.UI.Lib.Commands
{
    /// <summary>
    /// A command that runs a delegate; WPF asks CanExecute again whenever it re-queries its commands.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        /// <summary>
        /// No predicate is given here, so CanExecute always returns true.
        /// </summary>
        public DelegateCommand(Action<object> execute) : this(execute, null)
        {
        }

        public DelegateCommand(Action<object> execute, Func<object, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Handlers fire only when WPF re-queries commands, for instance after input or focus
        /// changes or after CommandManager.InvalidateRequerySuggested.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            // Runs without checking CanExecute, so code that calls Execute directly must check
            // CanExecute itself.
            _execute(parameter);
        }
    }
}
