// Stand-in for the host framework's command (Aurora.View.DelegateCommand): runs the action it was made with,
// asking the optional predicate first.
using System;
using System.Windows.Input;

namespace Aurora.View
{
    public partial class DelegateCommand : ICommand
    {
        private readonly Action<object> _Execute;
        private readonly Func<object, bool> _CanExecute;

        public DelegateCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            _Execute = execute;
            _CanExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _CanExecute == null || _CanExecute(parameter);

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
                _Execute(parameter);
        }

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
