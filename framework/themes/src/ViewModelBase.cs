using System;
using System.ComponentModel;
using System.Windows.Input;

namespace evritra.themes.generic.ViewModels
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual void LoadData(object data) { }

        public virtual void Dispose() { }
    }
}

namespace evritra.themes.generic.Command
{
    public class ReplayCommand : ICommand
    {
        private readonly Action<object> execute;

        public ReplayCommand(Action<object> execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter)
        {
            execute?.Invoke(parameter);
        }
    }

    /// <summary>A command whose action takes no parameter.</summary>
    public class RelayCommand : ReplayCommand
    {
        public RelayCommand(Action execute) : base(parameter => execute()) { }
    }
}
