using System;
using System.Windows.Input;

namespace Lantavik.Util.AutoLoad
{
    /// <summary>
    /// A command that runs the given action; it can always execute.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> execute;

        public DelegateCommand(Action<object> execute)
        {
            ArgumentValidator.AssertNotNull(execute, "execute");
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
