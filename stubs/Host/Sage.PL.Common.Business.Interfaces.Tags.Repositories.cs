// Stand-in for the ERP host's types (the host is not on these machines).
using System;

namespace Sage.PL.Common.Business.Interfaces.Tags.Repositories;

public interface ICachedTagsRepository
{
    void RegisterTags(string dataName, Guid dictionaryGuid);
}

// A tag is the id of an element of the tags dictionary.
public interface ICardIndexTagRepository<T>
{
    int? GetTag(int itemId);
    void SetTag(int itemId, int? tagElementId);
}
