// Stand-in for the ERP host (the host is not on these machines): the host's data services: dictionaries, notes, tags and metadata objects.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using Sage.PL.Common.Business.Interfaces.Contractors.Repositiories;
using Sage.PL.Common.Business.Interfaces.Metadata.DTO;
using Sage.PL.Common.Business.Interfaces.Tags.Repositories;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Services;
using Sage.PL.Common.SQL.DAL;
using Sage.PL.Forte.Dictionaries.Interfaces.Dto;
using Sage.PL.Forte.Dictionaries.Interfaces.Repositories;

namespace Host.Services
{
    // The database of the SA connection string; parameters are given as name, value pairs.
    internal static class HostDb
    {
        public static T Run<T>(Func<SqlConnection, T> work)
        {
            using (var connection = new SqlConnection(ConnectionStringSupplier.SAConnectionString))
            {
                connection.Open();
                return work(connection);
            }
        }

        public static SqlCommand Command(this SqlConnection connection, string sql, params object[] parameters)
        {
            var command = new SqlCommand(sql, connection);
            for (var i = 0; i < parameters.Length; i += 2)
                command.Parameters.AddWithValue((string)parameters[i], parameters[i + 1] ?? DBNull.Value);
            return command;
        }

        public static List<T> Read<T>(string sql, Func<IDataRecord, T> map, params object[] parameters) => Run(connection =>
        {
            var rows = new List<T>();
            using (var reader = connection.Command(sql, parameters).ExecuteReader())
                while (reader.Read())
                    rows.Add(map(reader));
            return rows;
        });
    }

    // The elements of SSCommon.STElements with the dictionary's guid; the table has no shortcut, so the name serves as one.
    public class CmnDictionaryRepository : ICmnDictionaryRepository
    {
        public CmnDictionary Get(Guid dictionaryGuid) => new CmnDictionary
        {
            Elements = HostDb.Read("SELECT ElementId, Name FROM SSCommon.STElements WHERE DictionaryGuid = @guid ORDER BY ElementId",
                r => new CmnDictionaryElement { Id = (int)r["ElementId"], Name = r["Name"] as string ?? "", Shortcut = r["Name"] as string ?? "" }, "@guid", dictionaryGuid)
        };
    }

    // The elements of a trade dictionary (PaymentRegistries, PaymentForms, ...) from the app setting of its name: "id=shortcut;id=shortcut".
    public class TradeDictionaryElementsService : ITradeDictionaryElementsService
    {
        public object GetElements(string dictionaryName, object arg2) => Settings.List(dictionaryName)
            .Select(e => e.Split(new[] { '=' }, 2))
            .Select(p => new TradeDictionaryElement { Id = int.Parse(p[0]), Shortcut = p.Length > 1 ? p[1] : "" })
            .ToList();
    }

    // The elements (id, name) of the dictionaries that the metadata objects' dictionary fields use.
    internal static class Dictionaries
    {
        public static IEnumerable<KeyValuePair<int, string>> Common(Guid dictionaryGuid) =>
            new CmnDictionaryRepository().Get(dictionaryGuid).Elements.Select(e => new KeyValuePair<int, string>(e.Id, e.Name));

        public static IEnumerable<KeyValuePair<int, string>> Trade(string dictionaryName) =>
            ((List<TradeDictionaryElement>)new TradeDictionaryElementsService().GetElements(dictionaryName, null)).Select(e => new KeyValuePair<int, string>(e.Id, e.Shortcut));
    }

    // A contractor's note is a row of SSCommon.STContractorNotes.
    public class ContractorsNotesRepository : IContractorsNotesRepository
    {
        public string GetElementNote(int elementId) =>
            HostDb.Read("SELECT Note FROM SSCommon.STContractorNotes WHERE ContractorId = @id", r => r["Note"] as string, "@id", elementId).FirstOrDefault();

        public void SaveElementNote(int elementId, string note) => HostDb.Run(c =>
        {
            c.Command("DELETE FROM SSCommon.STContractorNotes WHERE ContractorId = @id", "@id", elementId).ExecuteNonQuery();
            return c.Command("INSERT INTO SSCommon.STContractorNotes (ContractorId, Note) VALUES (@id, @note)", "@id", elementId, "@note", note).ExecuteNonQuery();
        });
    }

    // Data name -> guid of its tags dictionary.
    public class CachedTagsRepository : ICachedTagsRepository
    {
        public Dictionary<string, Guid> Tags { get; } = new();

        public void RegisterTags(string dataName, Guid dictionaryGuid) => Tags[dataName] = dictionaryGuid;
    }

    public class MetadataDTOFactory : IMetadataDTOFactory
    {
        private static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        public T Empty<T>() where T : class => Activator.CreateInstance<T>();

        public T Clone<T>(T source) where T : class => (T)Copy(source);

        // The metadata objects (contractor, its field objects, address, custom fields) are copied; anything else is shared.
        private static object Copy(object value)
        {
            if (value is Dictionary<string, object> fields)
                return fields.ToDictionary(f => f.Key, f => Copy(f.Value));
            if (value == null || value.GetType().Namespace != typeof(Contractor).Namespace)
                return value;
            var copy = memberwiseClone.Invoke(value, null);
            for (var type = value.GetType(); type != null; type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    field.SetValue(copy, Copy(field.GetValue(value)));
            return copy;
        }
    }
}
