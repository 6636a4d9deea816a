// Stand-in for the ERP host's types (the host is not on these machines).
using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using Sage.PL.App.Interfaces.DTO;
using Sage.PL.App.Interfaces.Enums;

namespace Sage.PL.App.Interfaces;

public interface IShellNavigator
{
    bool? ShowDialog(object view, string title, WindowLayoutType layoutType);
    void AddMenuItem(string menuName, MenuItem menuItem);
    void AddNavigationItem(string id, string group, string title, Action execute, Func<bool> canExecute, Func<bool> isVisible, int order);
    void AddNavigationItem(string id, string group, string title, ICommand command, Func<bool> canExecute, int order);
    void RegisterCommand(ICommand command, ExecutedRoutedEventHandler executed, CanExecuteRoutedEventHandler canExecute);
}

public interface IApplicationInfo
{
    string ModuleCode { get; }
}

public interface IAppNavigator
{
    Task<T> ShowViewAsync<T>(Func<T> viewFactory, OpenViewParams openViewParams);
}

public interface IWebViewOwinControlService
{
    void ShowWebViewForm(string dataName, int itemId);
}
