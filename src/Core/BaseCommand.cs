using System;
using System.Windows.Input;

namespace Core
{
    /// <summary>
    /// 执行一个方法的命令
    /// </summary>
    public class BaseCommand : ICommand
    {
        private readonly Action _execute;

        public BaseCommand(Action execute)
        {
            _execute = execute;
        }

        /// <summary>
        /// Never raised; the empty accessors keep bound controls permanently enabled.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            // Always true, matching the silent CanExecuteChanged.
            return true;
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }
}
