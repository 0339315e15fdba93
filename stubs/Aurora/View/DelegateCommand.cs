// Stand-in for the host framework's command (Aurora.View.DelegateCommand): an ICommand that runs the action it is
// given with the command parameter, when the optional predicate allows it.
using System;
using System.Windows.Input;

namespace Aurora.View
{
    public partial class DelegateCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public DelegateCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
                _execute?.Invoke(parameter);
        }
    }
}
