// Stand-in for the ERP host's types (the host is not on these machines).
using System;
using System.Windows.Input;

namespace Sage.PL.Common.Controls.Commands;

public class RelayCommand2 : ICommand
{
    private readonly Action execute;
    private readonly Func<bool> canExecute;

    public RelayCommand2(Action execute, Func<bool> canExecute)
    {
        this.execute = execute;
        this.canExecute = canExecute;
    }

    public event EventHandler CanExecuteChanged;

    public bool CanExecute(object parameter) => canExecute == null || canExecute();

    public void Execute(object parameter) => execute?.Invoke();

    public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
}

public static class CardIndexGridControlCommands
{
    public static readonly RoutedUICommand Refresh = new RoutedUICommand("Odśwież", "Refresh", typeof(CardIndexGridControlCommands));
}
