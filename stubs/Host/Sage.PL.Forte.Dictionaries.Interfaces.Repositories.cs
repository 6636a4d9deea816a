// Stand-in for the ERP host's types (the host is not on these machines).
using System;
using Sage.PL.Forte.Dictionaries.Interfaces.Dto;

namespace Sage.PL.Forte.Dictionaries.Interfaces.Repositories;

public interface ICmnDictionaryRepository
{
    CmnDictionary Get(Guid dictionaryGuid);
}
