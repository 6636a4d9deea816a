// Stand-in for the ERP host's types (the host is not on these machines).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Host.Services;
using Sage.PL.Common.Interfaces;

namespace Sage.PL.Common.Controls.Views;

public enum ImportSchemeType { None }

public class ImportMapping
{
    public ImportMapping(string databaseField, string displayName, string importField, Color color, string customFieldSymbol)
    {
        this.DatabaseField = databaseField;
        this.DisplayName = displayName;
        this.ImportField = importField;
        this.Color = color;
        this.CustomFieldSymbol = customFieldSymbol;
    }

    public string DatabaseField { get; }
    public string DisplayName { get; }
    public string ImportField { get; set; }
    public Color Color { get; }
    public string CustomFieldSymbol { get; }
}

public class ImportMappingWindow
{
    private readonly List<ImportMapping> cardFields;

    public bool userConfirmMapping;

    public ImportMappingWindow(ImportSchemeType schemeType, List<ImportMapping> cardFields, List<string> importFields)
    {
        this.cardFields = cardFields;
        this.ImportFields = importFields;
    }

    public List<string> ImportFields { get; }

    // One combo of the sheet's columns per card field; a column named like the field is chosen to begin with.
    public MessageResult ShowImportWindow()
    {
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        var combos = new List<ComboBox>();
        foreach (var field in cardFields)
        {
            var label = new TextBlock { Text = field.DisplayName, Foreground = new SolidColorBrush(field.Color), Margin = new Thickness(0, 2, 8, 2), VerticalAlignment = VerticalAlignment.Center };
            var combo = new ComboBox { ItemsSource = new[] { "" }.Concat(ImportFields).ToList(), Margin = new Thickness(0, 2, 0, 2) };
            combo.SelectedItem = string.IsNullOrEmpty(field.ImportField) ? ImportFields.FirstOrDefault(f => string.Equals(f, field.DisplayName, StringComparison.OrdinalIgnoreCase)) ?? "" : field.ImportField;
            grid.RowDefinitions.Add(new RowDefinition());
            Grid.SetRow(label, combos.Count);
            Grid.SetRow(combo, combos.Count);
            Grid.SetColumn(combo, 1);
            grid.Children.Add(label);
            grid.Children.Add(combo);
            combos.Add(combo);
        }
        userConfirmMapping = HostDialog.Show(new ScrollViewer { Content = grid, MaxHeight = 500 }, "Odwzorowanie importowanych pól", 450, System.Windows.Application.Current?.MainWindow);
        if (!userConfirmMapping)
            return MessageResult.Cancel;
        for (var i = 0; i < combos.Count; i++)
            cardFields[i].ImportField = combos[i].SelectedItem as string ?? "";
        return MessageResult.OK;
    }

    public List<ImportMapping> GetImportMappingList() => cardFields;

    public bool MappingExists() => cardFields.Any(m => !string.IsNullOrEmpty(m.ImportField));
}
