// Stand-in for the ERP host's types (the host is not on these machines).
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using Host.Services;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Forte.Dictionaries.Interfaces.Dto;

namespace Sage.PL.Common.Business.Interfaces.Metadata.DTO;

internal interface IFieldValue
{
    object GetValue(bool displayValue);
}

public class DataField<T> : IFieldValue
{
    public T Value { get; set; }

    public override string ToString() => Value?.ToString();

    object IFieldValue.GetValue(bool displayValue) => displayValue && this is DictionaryDataField<T> d ? d.DisplayValue : (object)Value;
}

public class DictionaryDataField<T> : DataField<T>
{
    public string DisplayValue { get; set; }

    // Finds the dictionary element of a value; set by whoever fills the field.
    public Func<T, object> ElementLookup { get; set; }

    public object GetByValue(T value) => ElementLookup?.Invoke(value);
}

public class Address
{
    public DataField<string> PostalCode { get; } = new DataField<string>();
    public DataField<string> Place { get; } = new DataField<string>();
    public DataField<string> Street { get; } = new DataField<string>();
    public DataField<string> HouseNo { get; } = new DataField<string>();
    public DataField<string> ApartmentNo { get; } = new DataField<string>();
    public DataField<string> Province { get; } = new DataField<string>();
    public DictionaryDataField<int> Country { get; } = new DictionaryDataField<int>();
}

public class ContactPerson
{
    public DataField<string> FirstName { get; } = new DataField<string>();
    public DataField<string> SurName { get; } = new DataField<string>();
    public DataField<string> Telephone1 { get; } = new DataField<string>();
    public DataField<string> Telephone2 { get; } = new DataField<string>();
    public DataField<string> Fax { get; } = new DataField<string>();
    public DataField<string> Email { get; } = new DataField<string>();
}

public class OperationResult
{
    public OperationResult(bool isError, IEnumerable<string> messages = null)
    {
        this.IsError = isError;
        this.Messages = messages ?? new string[0];
    }

    public bool IsError { get; }
    public IEnumerable<string> Messages { get; }
}

// Kept in SSCommon.STContractors (Shortcut, Name, Nip, MainAddress.Place, IsActive, MarkerId); the other fields stay in memory.
public class Contractor
{
    // Custom fields by visible name.
    private readonly Dictionary<string, object> customFields = new Dictionary<string, object>();

    public DataField<int> Id { get; } = new DataField<int>();
    public DataField<string> Name { get; } = new DataField<string>();
    public DataField<string> Shortcut { get; } = new DataField<string>();
    public DataField<string> Subject { get; } = new DataField<string>();
    public DataField<string> Nip { get; } = new DataField<string>();
    public DataField<string> Regon { get; } = new DataField<string>();
    public DataField<string> Pesel { get; } = new DataField<string>();
    public DataField<bool> Vies { get; } = new DataField<bool>();
    public DataField<bool> VatPayerActive { get; } = new DataField<bool>();
    public DataField<bool> LinkedUnit { get; } = new DataField<bool>();
    public DataField<string> FirstName { get; } = new DataField<string>();
    public DataField<string> SurName { get; } = new DataField<string>();
    public Address MainAddress { get; } = new Address();
    public ContactPerson ContactPerson { get; } = new ContactPerson();
    public DictionaryDataField<int> PayRegistryId { get; } = new DictionaryDataField<int>();
    public DictionaryDataField<int> PaymentFormId { get; } = new DictionaryDataField<int>();
    public DataField<double> DiscountPercent { get; } = new DataField<double>();
    public DataField<bool> IsLimitActive { get; } = new DataField<bool>();
    public DataField<string> LimitCurrency { get; } = new DataField<string>();
    public DataField<double> LimitValue { get; } = new DataField<double>();
    public DataField<bool> PriceNegotiation { get; } = new DataField<bool>();
    public DataField<string> Status { get; } = new DataField<string>();
    public DictionaryDataField<int> ContractorKindId { get; } = new DictionaryDataField<int>();
    public DataField<int> CatalogId { get; } = new DataField<int>();
    public DictionaryDataField<int> MarkerId { get; } = new DictionaryDataField<int> { ElementLookup = FindMarker };
    public bool IsActive { get; set; }

    public List<CustomFieldDefinition> CustomFieldsDefinitions { get; set; } = new List<CustomFieldDefinition>();

    public IEnumerable<CustomFieldDefinition> GetCustomFieldsDefinitions() => CustomFieldsDefinitions;

    public OperationResult New()
    {
        var fresh = new Contractor { CustomFieldsDefinitions = CustomFieldsDefinitions, IsActive = true };
        foreach (var field in typeof(Contractor).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            field.SetValue(this, field.GetValue(fresh));
        return new OperationResult(false);
    }

    public OperationResult Read(int id)
    {
        New();
        var found = HostDb.Read("SELECT c.Shortcut, c.Name, c.Nip, c.Place, c.IsActive, c.MarkerId, e.Name AS MarkerName FROM SSCommon.STContractors c " +
            "LEFT JOIN SSCommon.STElements e ON e.ElementId = c.MarkerId WHERE c.id = @id", r =>
            {
                Shortcut.Value = r["Shortcut"] as string;
                Name.Value = r["Name"] as string;
                Nip.Value = r["Nip"] as string;
                MainAddress.Place.Value = r["Place"] as string;
                IsActive = r["IsActive"] as bool? ?? true;
                MarkerId.Value = r["MarkerId"] as int? ?? 0;
                MarkerId.DisplayValue = r["MarkerName"] as string;
                return true;
            }, "@id", id).Any();
        if (!found)
            return new OperationResult(true, new[] { $"Nie znaleziono kontrahenta o identyfikatorze {id}." });
        Id.Value = id;
        return new OperationResult(false);
    }

    // Inserts a new contractor (Id 0) or updates the row of Id.
    public OperationResult Update(bool ownTransaction = false)
    {
        if (string.IsNullOrWhiteSpace(Shortcut.Value) || string.IsNullOrWhiteSpace(Name.Value))
            return new OperationResult(true, new[] { "Kod i nazwa kontrahenta są wymagane." });
        var values = new object[] { "@shortcut", Shortcut.Value, "@name", Name.Value, "@nip", Nip.Value, "@place", MainAddress.Place.Value,
            "@isActive", IsActive, "@markerId", MarkerId.Value == 0 ? null : (object)MarkerId.Value, "@id", Id.Value };
        try
        {
            Id.Value = HostDb.Run(c =>
            {
                if (Id.Value != 0)
                {
                    c.Command("UPDATE SSCommon.STContractors SET Shortcut = @shortcut, Name = @name, Nip = @nip, Place = @place, IsActive = @isActive, MarkerId = @markerId WHERE id = @id", values).ExecuteNonQuery();
                    return Id.Value;
                }
                c.Command("INSERT INTO SSCommon.STContractors (Shortcut, Name, Nip, Place, IsActive, MarkerId) VALUES (@shortcut, @name, @nip, @place, @isActive, @markerId)", values).ExecuteNonQuery();
                return (int)c.Command("SELECT MAX(id) FROM SSCommon.STContractors").ExecuteScalar();
            });
        }
        catch (SqlException ex)
        {
            return new OperationResult(true, new[] { ex.Message });
        }
        return new OperationResult(false);
    }

    // STElements has no shortcut column: a marker's shortcut is its element id (0, no marker).
    private static object FindMarker(int id) => id == 0 ? new CmnDictionaryElement { Shortcut = "0" } :
        HostDb.Read("SELECT Name FROM SSCommon.STElements WHERE ElementId = @id", r => new CmnDictionaryElement { Id = id, Name = r["Name"] as string, Shortcut = id.ToString() }, "@id", id).FirstOrDefault();

    public DataField<T> GetCustomField<T>(string visibleName) => GetField(visibleName, () => new DataField<T>());

    public DictionaryDataField<T> GetDictionaryCustomField<T>(string visibleName) => GetField(visibleName, () => new DictionaryDataField<T>());

    public object GetCustomFieldValueBySymbol(string symbol, bool displayValue)
    {
        var definition = CustomFieldsDefinitions.FirstOrDefault(d => d.Symbol == symbol);
        return definition != null && customFields.TryGetValue(definition.VisibleName, out var field) ? ((IFieldValue)field).GetValue(displayValue) : null;
    }

    private TField GetField<TField>(string visibleName, Func<TField> create) where TField : class
    {
        if (!(customFields.TryGetValue(visibleName, out var field) && field is TField typed))
        {
            customFields[visibleName] = typed = create();
        }
        return typed;
    }
}
