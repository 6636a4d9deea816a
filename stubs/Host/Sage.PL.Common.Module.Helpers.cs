// Stand-in for the ERP host's types (the host is not on these machines).
using System;
using System.Windows;
using System.Windows.Input;
using Sage.PL.Common.Application.ViewModels.SideBars;
using Sage.PL.Common.Interfaces.CardIndex;
using Sage.PL.Common.Interfaces.UserSettings;
using Unity;

namespace Sage.PL.Common.Module.Helpers;

public static class UserSettingsHelper
{
    public static bool ShouldUseLastFrameParams(IUserSettingsService userSettingsService)
    {
        object value = null;
        userSettingsService?.GetApplicationUserSettings()?.Values.TryGetValue("UseLastFrameParams", out value);
        return value as bool? ?? false;
    }
}

// A toolbar or context-menu entry of a card index, as a module registers it for the host to read.
public class CardIndexCommandPlugin
{
    public Type DataType { get; set; }
    public string Name { get; set; }
    public string Caption { get; set; }
    public string IconName { get; set; }
    public ICommand Command { get; set; }
    public Func<bool> IsInToolbar { get; set; }
    public Func<bool> IsInContextMenu { get; set; }
    public Func<bool> IsVisible { get; set; }
    public InputGesture[] Gestures { get; set; }
    public string CardIndexName { get; set; }
    public string MenuName { get; set; }
    public string DataName { get; set; }
    public string ChangePermission { get; set; }
    public HorizontalAlignment HorizontalAlignment { get; set; }
    public VerticalAlignment VerticalAlignment { get; set; }
}

// Each plugin is registered as a named CardIndexCommandPlugin instance ("<data type>|<caption or name>").
public static class CardIndexPluginsRegistration
{
    public static void RegisterCommandPlugin<T>(this IUnityContainer container, string caption, string iconName, ICommand command, Func<bool> isInToolbar = null, Func<bool> isInContextMenu = null, params InputGesture[] gestures) =>
        Add<T>(container, caption, new CardIndexCommandPlugin { Caption = caption, IconName = iconName, Command = command, IsInToolbar = isInToolbar, IsInContextMenu = isInContextMenu, Gestures = gestures });

    public static void RegisterCommandPluginSeparator<T>(this IUnityContainer container, string name, string caption, string iconName, ICommand command, Func<bool> isInToolbar, Func<bool> isInContextMenu) =>
        Add<T>(container, name, new CardIndexCommandPlugin { Name = name, Caption = caption, IconName = iconName, Command = command, IsInToolbar = isInToolbar, IsInContextMenu = isInContextMenu });

    public static void RegisterCommandPluginWithMenu<T>(this IUnityContainer container, string caption, string iconName, string cardIndexName, string menuName) =>
        Add<T>(container, caption, new CardIndexCommandPlugin { Caption = caption, IconName = iconName, CardIndexName = cardIndexName, MenuName = menuName });

    public static void RegisterCommandPluginWithToggleButton<T>(this IUnityContainer container, string caption, string iconName, string dataName, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment, ICommand command, Func<bool> isVisible, params InputGesture[] gestures) =>
        Add<T>(container, caption, new CardIndexCommandPlugin { Caption = caption, IconName = iconName, DataName = dataName, HorizontalAlignment = horizontalAlignment, VerticalAlignment = verticalAlignment, Command = command, IsVisible = isVisible, Gestures = gestures });

    public static void RegisterFiltersSideBar<T>(this IUnityContainer container) =>
        container.RegisterType<ICardIndexPlugin<T>, SideBarFiltersViewModel<T>>("SideBarFiltersViewModel");

    // Name holds the key of the tag column template.
    public static void RegisterQuickTagChooser<T>(this IUnityContainer container, string cardIndexName, string columnTemplateKey, string changePermission) =>
        Add<T>(container, columnTemplateKey, new CardIndexCommandPlugin { Name = columnTemplateKey, CardIndexName = cardIndexName, ChangePermission = changePermission });

    private static void Add<T>(IUnityContainer container, string key, CardIndexCommandPlugin plugin)
    {
        plugin.DataType = typeof(T);
        container.RegisterInstance(typeof(T).FullName + "|" + key, plugin);
    }
}
