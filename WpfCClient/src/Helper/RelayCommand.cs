/*
 * Wraps delegates as ICommand objects so view models can expose actions to WPF bindings.
 * CanExecuteChanged is forwarded to CommandManager.RequerySuggested, so WPF itself re-queries
 * CanExecute; nothing here raises it. RelayCommand<T> casts the command parameter to T, and
 * DelegateCommand fixes T to object.
 */
using System;
using System.Windows.Input;

namespace WpfCClient.Helper
{
    /// <summary>
    /// Command over an action; WPF asks CanExecute again whenever the input changes (CommandManager).
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        /// <summary>
        /// Without canExecute, CanExecute returns true and the command stays enabled.
        /// </summary>
        public RelayCommand(Action execute, Func<bool> canExecute = null)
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
            // The parameter is ignored by both CanExecute and Execute.
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }

    /// <summary>
    /// Command over an action taking the command parameter.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// An enabled command that is invoked with a parameter that is not a T still reaches
        /// Execute, where the same cast throws.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            // A parameter that is not a T makes this cast throw.
            return _canExecute == null || _canExecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            _execute((T)parameter);
        }
    }

    /// <summary>
    /// Command over an action taking the command parameter as an object.
    /// </summary>
    public class DelegateCommand : RelayCommand<object>
    {
        /// <summary>
        /// With T as object the casts always succeed, including on a null parameter.
        /// </summary>
        public DelegateCommand(Action<object> execute, Func<object, bool> canExecute = null) : base(execute, canExecute)
        {
        }
    }
}
