// Stand-in for the ERP host's types (the host is not on these machines).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Interfaces.CardIndex;

namespace Sage.PL.Common.Controls;

public class CardIndexCommandParam
{
    public int CurrentItemId { get; set; }

    // The selected ids of the card index.
    public IEnumerable<object> Sources { get; set; } = new List<object>();

    public object Parent { get; set; }

    // Side-bar filter selections ("KindId", "CatalogId").
    public Dictionary<string, int?> SelectedFilters { get; } = new Dictionary<string, int?>();

    public T GetInterface<T>() where T : class => Parent as T;
}

public class CardIndexOperationCommandParam
{
    public object Parent { get; set; }

    public IEnumerable<object> Sources { get; private set; }

    public void SetSources(IEnumerable<object> sources)
    {
        this.Sources = sources;
    }

    public T GetInterface<T>() where T : class => Parent as T;
}

public class CardIndexGridControl
{
    public List<int> SelectedIds { get; set; } = new List<int>();

    public IEnumerable<int> GetSelectedRowsIterator() => SelectedIds;
}

public class CardIndexControl : ContentControl, IExport
{
    public void ExportGridDataToExcel() => throw new NotImplementedException("filled by the card-index issue");

    public void ExportGridDataToPdf(bool arg) => throw new NotImplementedException("filled by the card-index issue");

    public void SelectAll() => throw new NotImplementedException("filled by the card-index issue");

    public void ReverseSelection() => throw new NotImplementedException("filled by the card-index issue");

    public void CopyToClipboard() => throw new NotImplementedException("filled by the card-index issue");
}

public class CommandButton : Button { }

public class CardIndexContextMenu
{
    private readonly string cardIndexName;

    // The register only raises MenuOperationsNeeded, which this stand-in cannot raise, so the list stays empty.
    private readonly List<CardIndexMenuOperation> operations = new List<CardIndexMenuOperation>();

    public CardIndexContextMenu(ICardIndexMenuOperationsRegister register, string cardIndexName, string menuName)
    {
        this.cardIndexName = cardIndexName;
    }

    public CardIndexMenuOperation GetSpecificMenuItem(string cardIndexName, string operationPath) =>
        cardIndexName == this.cardIndexName ? operations.FirstOrDefault(o => o.MenuPath == operationPath) : null;
}
