using System;
using System.Windows.Input;

namespace UninstallSurvey
{
    public class ReplayCommand : ICommand
    {
        private readonly Action<object> execute;

        public ReplayCommand(Action<object> execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) { return true; }

        public void Execute(object parameter) { execute(parameter); }
    }
}
