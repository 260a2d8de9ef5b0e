/*
 * Adapts a delegate, plus an optional predicate, to WPF's ICommand so a control can bind to it.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace VeltaLix.ViewModels
{
    public class RelayCommand : ICommand
    {
        #region Private Fields
        private readonly Action<object> _Execute;
        private readonly Func<object, bool> _CanExecute;
        #endregion Private Fields

        #region Public Constructors
        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// The action is required, so a null one fails at construction; a null predicate means the
        /// command can always execute.
        /// </summary>
        public RelayCommand(Action<object> execute, Func<object, bool> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute", "Execute cannot be null.");
            }

            _Execute = execute;
            _CanExecute = canExecute;
        }
        #endregion Public Constructors

        #region ICommand Members

        /// <summary>
        /// Subscribers are forwarded to CommandManager.RequerySuggested, so WPF re-checks
        /// CanExecute on its own input events without this class raising the event.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                CommandManager.RequerySuggested += value;
            }

            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }

        public void Execute(object parameter)
        {
            _Execute(parameter);
        }

        public bool CanExecute(object parameter)
        {
            if (_CanExecute == null)
            {
                return true;
            }

            return _CanExecute(parameter);
        }

        #endregion ICommand Members
    }
}
