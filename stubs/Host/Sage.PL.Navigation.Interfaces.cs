// Stand-in for the ERP host's types (the host is not on these machines).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sage.PL.Navigation.Interfaces;

public enum FormState { Read, New, Edit, View }

public enum PreferredViewVisibility { Any, OnlyEnabled, OnlyDisabled }

public class OpenEditFormArgs
{
    public OpenEditFormArgs(string formName, FormState formState, IEnumerable<object> openArgs)
    {
        this.FormName = formName;
        this.FormState = formState;
        this.Sources = openArgs;
        // Card-index sources carry the selected ids: the first one is the item to open.
        this.ItemId = openArgs?.OfType<int>().FirstOrDefault() ?? 0;
    }

    public string FormName { get; }
    public FormState FormState { get; }
    public IEnumerable<object> Sources { get; }
    public int ItemId { get; set; }
    public IDictionary<string, object> NamedParams { get; } = new Dictionary<string, object>();
    public PreferredViewVisibility PreferredVisibility { get; set; }
}

// A handler's answer: whether it took the request, plus any values it hands back.
public class CardIndexViewOpenResult : Dictionary<string, object>
{
    public CardIndexViewOpenResult(bool handled)
    {
        this.Handled = handled;
    }

    public bool Handled { get; }

    public static implicit operator CardIndexViewOpenResult(bool handled) => new CardIndexViewOpenResult(handled);
}

public interface ICardIndexFormsNavigator
{
    void RegisterHandler<TArgs, TResult>(Func<TArgs, TResult> handler, int priority);
    void RegisterHandler(Func<OpenEditFormArgs, CardIndexViewOpenResult> handler, int priority);
    CardIndexViewOpenResult OpenForm(OpenEditFormArgs args);
}
