// Stand-in for the ERP host's types (the host is not on these machines).
using System;
using Sage.PL.Common.Metadata.API.Enums;

namespace Sage.PL.Common.Metadata.API.DTO;

public class TradeDictionaryElement
{
    public int Id { get; set; }
    public string Shortcut { get; set; }
}

public class CustomFieldDefinition
{
    public int Id { get; set; }
    public bool IsReadOnly { get; set; }
    public string Symbol { get; set; }
    public string Description { get; set; }
    public string VisibleName { get; set; }
    public Guid? ElementKindGuid { get; set; }
    public Type Type { get; set; }
}

public class DataFieldMessage
{
    public string Message { get; set; }
    public MessageSeverity Severity { get; set; }
    public string XPath { get; set; }
}
