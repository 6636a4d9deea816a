// Stand-in for the ERP host's types (the host is not on these machines).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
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

    public MessageResult ShowImportWindow() => throw new NotImplementedException("filled by the host issue");

    public List<ImportMapping> GetImportMappingList() => cardFields;

    public bool MappingExists() => cardFields.Any(m => !string.IsNullOrEmpty(m.ImportField));
}
