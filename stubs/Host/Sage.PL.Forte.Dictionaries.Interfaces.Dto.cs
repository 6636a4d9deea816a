// Stand-in for the ERP host's types (the host is not on these machines).
using System.Collections.Generic;

namespace Sage.PL.Forte.Dictionaries.Interfaces.Dto;

public class CmnDictionaryElement
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Shortcut { get; set; }
}

public class CmnDictionary
{
    public IEnumerable<CmnDictionaryElement> Elements { get; set; } = new List<CmnDictionaryElement>();
}
