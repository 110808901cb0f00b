// Stand-in for Prism.Commands.DelegateCommand<T>, written from the app's calls.
using System;
using System.Windows.Input;

namespace Prism.Commands
{
    public class DelegateCommand<T> : ICommand
    {
        readonly Action<T> _executeMethod;

        public DelegateCommand(Action<T> executeMethod)
        {
            _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
        }

        // The command can always run, so its CanExecute never changes.
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public void Execute(T parameter) => _executeMethod(parameter);

        void ICommand.Execute(object parameter) => Execute((T)parameter);

        bool ICommand.CanExecute(object parameter) => true;
    }
}
