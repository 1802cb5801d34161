// Stand-in for Prism 4 (Microsoft.Practices.Prism), which is not served here: only the members
// that the project calls, written from those callers.
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Microsoft.Practices.Prism.ViewModel
{
    /// <summary>Base class of the view models and models: raises PropertyChanged by name.</summary>
    public abstract class NotificationObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

namespace Microsoft.Practices.Prism.Commands
{
    /// <summary>A command that runs a delegate with the command parameter as T.</summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> executeMethod;

        public DelegateCommand(Action<T> executeMethod)
        {
            this.executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            executeMethod(parameter == null ? default(T) : (T)parameter);
        }
    }

    /// <summary>A command without a parameter.</summary>
    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action executeMethod)
            : base(o => executeMethod())
        {
            if (executeMethod == null)
            {
                throw new ArgumentNullException(nameof(executeMethod));
            }
        }
    }
}
