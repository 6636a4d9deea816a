// Stand-in for the ERP host's types (the host is not on these machines).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Data;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Sage.PL.Common.Controls.Commands;
using Sage.PL.Common.Controls.Helpers;
using Sage.PL.Common.Module.Helpers;
using Unity;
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

// The card index's grid: the rows of a card-index source; each row's "Id" property is its item id.
public class CardIndexGridControl : DataGrid, IExport
{
    public CardIndexGridControl()
    {
        this.IsReadOnly = true;
        this.SelectionMode = DataGridSelectionMode.Extended;
    }

    public IEnumerable<int> GetSelectedRowsIterator() => SelectedItems.Cast<object>().Select(IdOf).ToList();

    public static int IdOf(object row) => (int)row.GetType().GetProperty("Id").GetValue(row);

    // The rows (all of them, or the selected ones) as a table of their public properties.
    public DataTable ToDataTable(bool selectedOnly)
    {
        var table = new DataTable();
        var rows = (selectedOnly ? SelectedItems : Items).Cast<object>().ToList();
        var properties = rows.Count > 0 ? rows[0].GetType().GetProperties() : new PropertyInfo[0];
        foreach (var property in properties)
            table.Columns.Add(property.Name, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType);
        foreach (var row in rows)
            table.Rows.Add(properties.Select(p => p.GetValue(row) ?? DBNull.Value).ToArray());
        return table;
    }

    public void ExportGridDataToExcel()
    {
        var path = ExportDataHelper.GetSavePath(null);
        if (string.IsNullOrEmpty(path))
            return;
        var workbook = new DevExpress.Spreadsheet.Workbook();
        DevExpress.Spreadsheet.WorksheetExtensions.Import(workbook.Worksheets[0], ToDataTable(false), true, 0, 0);
        workbook.SaveDocument(path, DevExpress.Spreadsheet.DocumentFormat.Xlsx);
    }
}

// The host's card-index control: a toolbar and context menu made of the plugins the modules registered for the
// row type, the card index's menu operations, and the grid of the source's rows.
public class CardIndexControl : ContentControl, IExport
{
    private readonly Func<IEnumerable> rows;
    private readonly CardIndexGridControl grid = new CardIndexGridControl();
    private readonly CardIndexCommandParam commandParam = new CardIndexCommandParam();

    public CardIndexControl(IUnityContainer container, string cardIndexName, Type dataType, Func<IEnumerable> rows)
    {
        this.rows = rows;
        commandParam.Parent = this;
        var toolbar = new ToolBar();
        var contextMenu = new ContextMenu();
        var operations = container.IsRegistered<ICardIndexMenuOperationsRegister>()
            ? container.Resolve<ICardIndexMenuOperationsRegister>().GetMenuOperations(cardIndexName) : new List<CardIndexMenuOperation>();
        foreach (var plugin in container.ResolveAll<CardIndexCommandPlugin>().Where(p => p.DataType == dataType))
        {
            if (plugin.MenuName != null)
            {
                var menu = new MenuItem { Header = plugin.Caption };
                foreach (var operation in operations.Where(o => o.MenuPath.StartsWith(plugin.MenuName + "~")))
                {
                    operation.CommandParameter.Parent = grid;
                    menu.Items.Add(new MenuItem { Header = operation.MenuPath.Substring(operation.MenuPath.IndexOf('!') + 1), Command = operation.Command, CommandParameter = operation.CommandParameter });
                }
                toolbar.Items.Add(new Menu { Items = { menu } });
                continue;
            }
            var separator = plugin.Caption == "-";
            if (plugin.IsInToolbar?.Invoke() ?? plugin.IsVisible?.Invoke() ?? true)
                toolbar.Items.Add(separator ? new Separator() : (object)new CommandButton { Content = plugin.Caption, Command = plugin.Command, CommandParameter = commandParam });
            if (plugin.IsInContextMenu?.Invoke() ?? false)
                contextMenu.Items.Add(separator ? new Separator() : (object)new MenuItem { Header = plugin.Caption, Command = plugin.Command, CommandParameter = commandParam });
            foreach (var gesture in plugin.Gestures ?? new InputGesture[0])
                InputBindings.Add(new InputBinding(plugin.Command, gesture) { CommandParameter = commandParam });
        }
        CommandBindings.Add(new CommandBinding(CardIndexGridControlCommands.Refresh, (s, e) => Refresh()));
        grid.ContextMenu = contextMenu;
        grid.SelectionChanged += (s, e) =>
        {
            commandParam.Sources = grid.GetSelectedRowsIterator().Cast<object>().ToList();
            commandParam.CurrentItemId = grid.SelectedItem == null ? 0 : CardIndexGridControl.IdOf(grid.SelectedItem);
        };
        var panel = new DockPanel();
        DockPanel.SetDock(toolbar, Dock.Top);
        panel.Children.Add(toolbar);
        panel.Children.Add(grid);
        Content = panel;
        Refresh();
    }

    public void Refresh() => grid.ItemsSource = rows().Cast<object>().ToList();

    public void ExportGridDataToExcel() => grid.ExportGridDataToExcel();

    // Prints the grid (a PDF printer gives the PDF).
    public void ExportGridDataToPdf(bool arg)
    {
        var dialog = new PrintDialog();
        if (dialog.ShowDialog() == true)
            dialog.PrintVisual(grid, "Kartoteka");
    }

    public void SelectAll() => grid.SelectAll();

    public void ReverseSelection()
    {
        var selected = grid.SelectedItems.Cast<object>().ToList();
        grid.SelectedItems.Clear();
        foreach (var row in grid.Items.Cast<object>().Where(r => !selected.Contains(r)).ToList())
            grid.SelectedItems.Add(row);
    }

    // The selected rows as tab-separated text, with a header line.
    public void CopyToClipboard()
    {
        var table = grid.ToDataTable(true);
        var lines = new[] { string.Join("\t", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)) }
            .Concat(table.Rows.Cast<DataRow>().Select(r => string.Join("\t", r.ItemArray)));
        Clipboard.SetText(string.Join(Environment.NewLine, lines));
    }
}

public class CommandButton : Button { }

public class CardIndexContextMenu
{
    private readonly string cardIndexName;
    private readonly IList<CardIndexMenuOperation> operations;

    public CardIndexContextMenu(ICardIndexMenuOperationsRegister register, string cardIndexName, string menuName)
    {
        this.cardIndexName = cardIndexName;
        this.operations = register.GetMenuOperations(cardIndexName);
    }

    public CardIndexMenuOperation GetSpecificMenuItem(string cardIndexName, string operationPath) =>
        cardIndexName == this.cardIndexName ? operations.FirstOrDefault(o => o.MenuPath == operationPath) : null;
}
