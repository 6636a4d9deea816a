// Stands in for Prism.Core (not served here): the module and container interfaces and DelegateCommand.
using System;
using System.Windows.Input;

namespace Prism.Ioc
{
    public interface IContainerProvider { }
    public interface IContainerRegistry { }
}

namespace Prism.Modularity
{
    public interface IModule
    {
        void RegisterTypes(Prism.Ioc.IContainerRegistry containerRegistry);
        void OnInitialized(Prism.Ioc.IContainerProvider containerProvider);
    }
}

namespace Prism.Commands
{
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canExecute;

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod = null)
        {
            this.execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            this.canExecute = canExecuteMethod;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => canExecute == null || canExecute(parameter == null ? default(T) : (T)parameter);

        public void Execute(object parameter) => execute(parameter == null ? default(T) : (T)parameter);

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod = null)
            : base(o => executeMethod(), canExecuteMethod == null ? (Func<object, bool>)null : o => canExecuteMethod())
        {
            if (executeMethod == null) throw new ArgumentNullException(nameof(executeMethod));
        }
    }
}
