// Stand-in for the ERP host's types (the host is not on these machines).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Sage.PL.Common.Controls;

namespace Sage.PL.Common.Interfaces.CardIndex;

// The host's card index reads its rows through GetData.
public interface ICardIndexQueryableSource<T>
{
    IEnumerable<T> GetData();
}

public interface ICardIndexNavigator { }

public interface ICardIndexNavigator<T> : ICardIndexNavigator { }

public interface ICardIndexPlugin<T> { }

public interface ICardIndexLastViewedItemsRepository
{
    Task SaveLastViewedItemsAsync(string cardIndexName, int itemId);
}

public interface ICardIndexMenuOperationsRegister
{
    event EventHandler<MenuOperationsNeededEventArgs> MenuOperationsNeeded;

    // Raises MenuOperationsNeeded for the card index and returns the operations the handlers added.
    IList<CardIndexMenuOperation> GetMenuOperations(string cardIndexName);
}

public class MenuOperationsNeededEventArgs : EventArgs
{
    public MenuOperationsNeededEventArgs(string cardIndexName)
    {
        this.CardIndexName = cardIndexName;
    }

    public string CardIndexName { get; }
    public IList<CardIndexMenuOperation> MenuOperations { get; } = new List<CardIndexMenuOperation>();
}

public class CardIndexMenuOperation
{
    public CardIndexMenuOperation(string menuPath, KeyGesture gesture, ICommand command, int group, string toolbarPath, double order)
    {
        this.MenuPath = menuPath;
        this.Gesture = gesture;
        this.Command = command;
    }

    public string MenuPath { get; }
    public KeyGesture Gesture { get; }
    public ICommand Command { get; }
    public CardIndexOperationCommandParam CommandParameter { get; } = new CardIndexOperationCommandParam();
}

public enum CardIndexViewVisibility { Enabled, Disabled }

public interface ICardIndexViewSelector
{
    CardIndexViewVisibility GetViewVisibility(string cardIndexName);
}

public interface ICardIndexFeaturesSwitch
{
    bool NewFormsCardIndexAvailable { get; }
}
