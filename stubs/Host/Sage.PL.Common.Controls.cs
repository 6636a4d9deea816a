// Stand-in for the ERP host's types (the host is not on these machines).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Data;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Host.Services;
using Sage.PL.Common.Controls.Commands;
using Sage.PL.Common.Controls.Helpers;
using Sage.PL.Common.Module.Helpers;
using Unity;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Interfaces.CardIndex;
using Sage.PL.Common.Business.Interfaces.Tags.Repositories;
using Sage.PL.Forte.Dictionaries.Interfaces.Dto;
using Sage.PL.Forte.Dictionaries.Interfaces.Repositories;
using Sage.PL.Users.Interfaces.Services;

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
    public DataTable ToDataTable(bool selectedOnly) => ToDataTable((selectedOnly ? SelectedItems : Items).Cast<object>().ToList());

    public static DataTable ToDataTable(IList<object> rows)
    {
        var table = new DataTable();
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

// The quick tag chooser's column: each row's tag read through the tag repository, changed by picking an element of
// the tags dictionary (or none) and saved through it; without the change permission the choice is read-only.
internal class TagColumn : DataGridColumn
{
    private readonly object repository;
    private readonly Type repositoryType;
    private readonly List<CmnDictionaryElement> elements;
    private readonly bool canChange;

    public TagColumn(object repository, Type repositoryType, IEnumerable<CmnDictionaryElement> elements, bool canChange)
    {
        this.repository = repository;
        this.repositoryType = repositoryType;
        this.elements = new[] { new CmnDictionaryElement { Name = "(brak)" } }.Concat(elements).ToList();
        this.canChange = canChange;
        this.Header = "Znacznik";
    }

    protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
    {
        if (dataItem?.GetType().GetProperty("Id") == null)
            return new TextBlock();
        var id = CardIndexGridControl.IdOf(dataItem);
        var tag = (int?)repositoryType.GetMethod("GetTag").Invoke(repository, new object[] { id });
        var combo = new ComboBox { ItemsSource = elements, DisplayMemberPath = "Name", IsEnabled = canChange, SelectedItem = elements.FirstOrDefault(e => e.Id == tag) ?? elements[0] };
        combo.SelectionChanged += (s, e) =>
            repositoryType.GetMethod("SetTag").Invoke(repository, new object[] { id, combo.SelectedItem is CmnDictionaryElement element && element.Id != 0 ? element.Id : (int?)null });
        return combo;
    }

    protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem) => GenerateElement(cell, dataItem);
}

// The host's card-index control: a toolbar and context menu made of the plugins the modules registered for the
// row type, the card index's menu operations, the grid of the source's rows and, for the data type of tagged items,
// the quick tag chooser's column. Gestures are bound on the grid as well, before its own keys.
public class CardIndexControl : ContentControl, IExport
{
    // The control last shown for each card index, for the host's print operation.
    private static readonly Dictionary<string, CardIndexControl> shown = new Dictionary<string, CardIndexControl>();

    private readonly Func<IEnumerable> rows;
    private readonly CardIndexGridControl grid = new CardIndexGridControl();
    private readonly CardIndexCommandParam commandParam = new CardIndexCommandParam();

    public CardIndexControl(IUnityContainer container, string cardIndexName, Type dataType, Func<IEnumerable> rows, Type taggedDataType = null)
    {
        this.rows = rows;
        shown[cardIndexName] = this;
        commandParam.Parent = this;
        void Bind(ICommand command, InputGesture gesture, object parameter)
        {
            InputBindings.Add(new InputBinding(command, gesture) { CommandParameter = parameter });
            grid.InputBindings.Add(new InputBinding(command, gesture) { CommandParameter = parameter });
        }
        var toolbar = new ToolBar();
        var contextMenu = new ContextMenu();
        var operations = container.IsRegistered<ICardIndexMenuOperationsRegister>()
            ? container.Resolve<ICardIndexMenuOperationsRegister>().GetMenuOperations(cardIndexName) : new List<CardIndexMenuOperation>();
        var plugins = container.ResolveAll<CardIndexCommandPlugin>().ToList();
        foreach (var plugin in plugins.Where(p => p.DataType == dataType))
        {
            if (plugin.MenuName != null)
            {
                var menu = new MenuItem { Header = plugin.Caption };
                foreach (var operation in operations.Where(o => o.MenuPath.StartsWith(plugin.MenuName + "~")))
                {
                    operation.CommandParameter.Parent = grid;
                    var parameter = operation.Command is RoutedCommand ? commandParam : (object)operation.CommandParameter;
                    menu.Items.Add(new MenuItem { Header = operation.MenuPath.Substring(operation.MenuPath.IndexOf('!') + 1), Command = operation.Command, CommandParameter = parameter, InputGestureText = operation.Gesture?.GetDisplayStringForCulture(null) });
                    if (operation.Gesture != null)
                        Bind(operation.Command, operation.Gesture, parameter);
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
                Bind(plugin.Command, gesture, commandParam);
        }
        var chooser = plugins.FirstOrDefault(p => p.DataType == taggedDataType && p.CardIndexName != null && p.Name != null);
        var tagRepositoryType = typeof(ICardIndexTagRepository<>).MakeGenericType(taggedDataType ?? typeof(object));
        if (chooser != null && container.IsRegistered(tagRepositoryType) && container.Resolve<ICachedTagsRepository>() is CachedTagsRepository tags
            && tags.Tags.TryGetValue(taggedDataType.Name, out var tagsDictionary))
        {
            var canChange = chooser.ChangePermission == null || container.Resolve<IPermissionsManager>().SafeVerifyAccess(chooser.ChangePermission);
            grid.Columns.Add(new TagColumn(container.Resolve(tagRepositoryType), tagRepositoryType, container.Resolve<ICmnDictionaryRepository>().Get(tagsDictionary).Elements, canChange));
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

    internal static CardIndexControl Shown(string cardIndexName) => shown.TryGetValue(cardIndexName, out var control) ? control : null;

    // Prints a table of the rows whose ids are given.
    internal void PrintRows(IEnumerable<int> ids, string title)
    {
        var table = CardIndexGridControl.ToDataTable(grid.Items.Cast<object>().Where(r => ids.Contains(CardIndexGridControl.IdOf(r))).ToList());
        var dialog = new PrintDialog();
        if (dialog.ShowDialog() != true)
            return;
        var rowGroup = new TableRowGroup();
        foreach (var cells in new[] { table.Columns.Cast<DataColumn>().Select(c => (object)c.ColumnName).ToArray() }.Concat(table.Rows.Cast<DataRow>().Select(r => r.ItemArray)))
        {
            var row = new TableRow();
            foreach (var cell in cells)
                row.Cells.Add(new TableCell(new Paragraph(new Run(Convert.ToString(cell)))));
            rowGroup.Rows.Add(row);
        }
        var document = new FlowDocument(new Table { RowGroups = { rowGroup } }) { ColumnWidth = dialog.PrintableAreaWidth, FontSize = 10 };
        dialog.PrintDocument(((IDocumentPaginatorSource)document).DocumentPaginator, title);
    }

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
