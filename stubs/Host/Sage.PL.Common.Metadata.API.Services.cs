// Stand-in for the ERP host's types (the host is not on these machines).
namespace Sage.PL.Common.Metadata.API.Services;

public interface IMetadataDTOFactory
{
    T Empty<T>() where T : class;
    T Clone<T>(T source) where T : class;
}

public interface ITradeDictionaryElementsService
{
    object GetElements(string dictionaryName, object arg2);
}
