// Stand-in for the ERP host's types (the host is not on these machines).
using System;
using System.Collections.Generic;
using System.Globalization;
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

    // The value as its column holds it: an empty dictionary field is NULL.
    object Stored { get; }

    // Sets the value from a column or text (invariant culture); NULL leaves the type's default.
    void Load(object value);
}

public class DataField<T> : IFieldValue
{
    public T Value { get; set; }

    public override string ToString() => Value?.ToString();

    object IFieldValue.GetValue(bool displayValue) => displayValue && this is DictionaryDataField<T> d ? d.DisplayValue : (object)Value;

    object IFieldValue.Stored => this is DictionaryDataField<T> && Equals(Value, default(T)) ? null : (object)Value;

    void IFieldValue.Load(object value) => Load(value == null || value is DBNull ? default : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture));

    internal virtual void Load(T value) => Value = value;
}

public class DictionaryDataField<T> : DataField<T>
{
    private string displayValue;

    // The dictionary's elements as id and name; set by whoever fills the field. Without them DisplayValue is kept as given.
    internal Func<IEnumerable<KeyValuePair<int, string>>> Elements { get; set; }

    // Setting a name looks it up (trimmed, case-insensitive) and sets Value and the dictionary's own spelling;
    // a name the dictionary does not hold leaves both empty.
    public string DisplayValue
    {
        get => displayValue;
        set
        {
            if (Elements == null)
            {
                displayValue = value;
                return;
            }
            var element = Elements().FirstOrDefault(e => string.Equals(e.Value?.Trim(), value?.Trim(), StringComparison.OrdinalIgnoreCase));
            displayValue = element.Value;
            Value = element.Value == null ? default : (T)(object)element.Key;
        }
    }

    // Finds the dictionary element of a value; set by whoever fills the field.
    public Func<T, object> ElementLookup { get; set; }

    public object GetByValue(T value) => ElementLookup?.Invoke(value);

    // A value read from the database: the name is its element's.
    internal override void Load(T value)
    {
        Value = value;
        displayValue = Elements?.Invoke().FirstOrDefault(e => Equals(e.Key, value)).Value;
    }
}

public class Address
{
    public DataField<string> PostalCode { get; } = new DataField<string>();
    public DataField<string> Place { get; } = new DataField<string>();
    public DataField<string> Street { get; } = new DataField<string>();
    public DataField<string> HouseNo { get; } = new DataField<string>();
    public DataField<string> ApartmentNo { get; } = new DataField<string>();
    public DataField<string> Province { get; } = new DataField<string>();
    public DictionaryDataField<int> Country { get; } = new DictionaryDataField<int> { Elements = () => Dictionaries.Trade("Countries") };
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

// Kept in SSCommon.STContractors (a column a field), its custom fields' values in SSCommon.STContractorCustomFieldValues.
public class Contractor
{
    // The host's dictionaries of contractor kinds and markers (SSCommon.STElements).
    private static readonly Guid KindsDictionaryGuid = new Guid("0CE26851-5729-4533-99B0-37E08B06D68B");
    private static readonly Guid MarkersDictionaryGuid = new Guid("4efba075-f67f-427a-bb3a-f98ceaf63101");

    // Custom fields by visible name.
    private readonly Dictionary<string, object> customFields = new Dictionary<string, object>();

    private List<CustomFieldDefinition> customFieldsDefinitions;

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
    public DictionaryDataField<int> PayRegistryId { get; } = new DictionaryDataField<int> { Elements = () => Dictionaries.Trade("PaymentRegistries") };
    public DictionaryDataField<int> PaymentFormId { get; } = new DictionaryDataField<int> { Elements = () => Dictionaries.Trade("PaymentForms") };
    public DataField<double> DiscountPercent { get; } = new DataField<double>();
    public DataField<bool> IsLimitActive { get; } = new DataField<bool>();
    public DataField<string> LimitCurrency { get; } = new DataField<string>();
    public DataField<double> LimitValue { get; } = new DataField<double>();
    public DataField<bool> PriceNegotiation { get; } = new DataField<bool>();
    public DataField<string> Status { get; } = new DataField<string>();
    public DictionaryDataField<int> ContractorKindId { get; } = new DictionaryDataField<int> { Elements = () => Dictionaries.Common(KindsDictionaryGuid) };
    public DataField<int> CatalogId { get; } = new DataField<int>();
    public DictionaryDataField<int> MarkerId { get; } = new DictionaryDataField<int> { Elements = () => Dictionaries.Common(MarkersDictionaryGuid), ElementLookup = FindMarker };
    public bool IsActive { get; set; }

    // The definitions in SSCommon.STCustomFieldDefinitions, read once per contractor object.
    public IEnumerable<CustomFieldDefinition> GetCustomFieldsDefinitions() => customFieldsDefinitions ??= HostDb.Read(
        "SELECT Id, Symbol, VisibleName, Description, Type, IsReadOnly, ElementKindGuid FROM SSCommon.STCustomFieldDefinitions ORDER BY Id",
        r => new CustomFieldDefinition
        {
            Id = (int)r["Id"],
            Symbol = r["Symbol"] as string,
            VisibleName = r["VisibleName"] as string,
            Description = r["Description"] as string,
            Type = Type.GetType((string)r["Type"], true),
            IsReadOnly = (bool)r["IsReadOnly"],
            ElementKindGuid = r["ElementKindGuid"] as Guid?
        });

    public OperationResult New()
    {
        var fresh = new Contractor { customFieldsDefinitions = customFieldsDefinitions, IsActive = true };
        foreach (var field in typeof(Contractor).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            field.SetValue(this, field.GetValue(fresh));
        return new OperationResult(false);
    }

    public OperationResult Read(int id)
    {
        New();
        var row = HostDb.Read("SELECT * FROM SSCommon.STContractors WHERE id = @id",
            r => Enumerable.Range(0, r.FieldCount).ToDictionary(r.GetName, r.GetValue), "@id", id).FirstOrDefault();
        if (row == null)
            return new OperationResult(true, new[] { $"Nie znaleziono kontrahenta o identyfikatorze {id}." });
        foreach (var (column, field) in Columns())
            field.Load(row[column]);
        IsActive = row["IsActive"] as bool? ?? true;
        Id.Value = id;
        var values = HostDb.Read("SELECT DefinitionId, Value FROM SSCommon.STContractorCustomFieldValues WHERE ContractorId = @id",
            r => (DefinitionId: (int)r["DefinitionId"], Value: r["Value"] as string), "@id", id);
        foreach (var value in values)
        {
            var definition = GetCustomFieldsDefinitions().FirstOrDefault(d => d.Id == value.DefinitionId);
            if (definition != null)
                CustomField(definition).Load(value.Value);
        }
        return new OperationResult(false);
    }

    // Inserts a new contractor (Id 0) or updates the row of Id, then writes the custom fields that are set.
    public OperationResult Update(bool ownTransaction = false)
    {
        if (string.IsNullOrWhiteSpace(Shortcut.Value) || string.IsNullOrWhiteSpace(Name.Value))
            return new OperationResult(true, new[] { "Kod i nazwa kontrahenta są wymagane." });
        var fields = Columns();
        var columns = fields.Select(c => c.Column).Concat(new[] { "IsActive" }).ToList();
        var values = fields.SelectMany(c => new[] { "@" + c.Column, c.Field.Stored }).Concat(new object[] { "@IsActive", IsActive, "@id", Id.Value }).ToArray();
        var customValues = GetCustomFieldsDefinitions().Where(d => customFields.ContainsKey(d.VisibleName))
            .Select(d => (d.Id, Value: ((IFieldValue)customFields[d.VisibleName]).Stored)).ToList();
        try
        {
            Id.Value = HostDb.Run(c =>
            {
                var id = Id.Value;
                if (id != 0)
                {
                    c.Command($"UPDATE SSCommon.STContractors SET {string.Join(", ", columns.Select(n => n + " = @" + n))} WHERE id = @id", values).ExecuteNonQuery();
                }
                else
                {
                    c.Command($"INSERT INTO SSCommon.STContractors ({string.Join(", ", columns)}) VALUES ({string.Join(", ", columns.Select(n => "@" + n))})", values).ExecuteNonQuery();
                    id = (int)c.Command("SELECT MAX(id) FROM SSCommon.STContractors").ExecuteScalar();
                }
                foreach (var (definitionId, value) in customValues)
                {
                    var keys = new object[] { "@contractorId", id, "@definitionId", definitionId,
                        "@value", value is DateTime date ? date.ToString("s") : Convert.ToString(value, CultureInfo.InvariantCulture) };
                    c.Command("DELETE FROM SSCommon.STContractorCustomFieldValues WHERE ContractorId = @contractorId AND DefinitionId = @definitionId", keys).ExecuteNonQuery();
                    if (value != null)
                        c.Command("INSERT INTO SSCommon.STContractorCustomFieldValues (ContractorId, DefinitionId, Value) VALUES (@contractorId, @definitionId, @value)", keys).ExecuteNonQuery();
                }
                return id;
            });
        }
        catch (SqlException ex)
        {
            return new OperationResult(true, new[] { ex.Message });
        }
        return new OperationResult(false);
    }

    // The columns of SSCommon.STContractors besides id and IsActive, and the fields they hold.
    private (string Column, IFieldValue Field)[] Columns() => new (string, IFieldValue)[]
    {
        ("Shortcut", Shortcut), ("Name", Name), ("Subject", Subject), ("Nip", Nip), ("Regon", Regon), ("Pesel", Pesel), ("Vies", Vies),
        ("VatPayerActive", VatPayerActive), ("LinkedUnit", LinkedUnit), ("FirstName", FirstName), ("SurName", SurName),
        ("PostalCode", MainAddress.PostalCode), ("Place", MainAddress.Place), ("Street", MainAddress.Street), ("HouseNo", MainAddress.HouseNo),
        ("ApartmentNo", MainAddress.ApartmentNo), ("Province", MainAddress.Province), ("Country", MainAddress.Country),
        ("ContactFirstName", ContactPerson.FirstName), ("ContactSurName", ContactPerson.SurName), ("Telephone1", ContactPerson.Telephone1),
        ("Telephone2", ContactPerson.Telephone2), ("Fax", ContactPerson.Fax), ("Email", ContactPerson.Email),
        ("PayRegistryId", PayRegistryId), ("PaymentFormId", PaymentFormId), ("DiscountPercent", DiscountPercent), ("IsLimitActive", IsLimitActive),
        ("LimitCurrency", LimitCurrency), ("LimitValue", LimitValue), ("PriceNegotiation", PriceNegotiation), ("Status", Status),
        ("ContractorKindId", ContractorKindId), ("CatalogId", CatalogId), ("MarkerId", MarkerId),
    };

    // STElements has no shortcut column: a marker's shortcut is its element id (0, no marker).
    private static object FindMarker(int id) => id == 0 ? new CmnDictionaryElement { Shortcut = "0" } :
        HostDb.Read("SELECT Name FROM SSCommon.STElements WHERE ElementId = @id", r => new CmnDictionaryElement { Id = id, Name = r["Name"] as string, Shortcut = id.ToString() }, "@id", id).FirstOrDefault();

    public DataField<T> GetCustomField<T>(string visibleName) => GetField(visibleName, () => new DataField<T>());

    // The field's elements are those of the dictionary its definition names.
    public DictionaryDataField<T> GetDictionaryCustomField<T>(string visibleName) => GetField(visibleName, () => new DictionaryDataField<T>
    {
        Elements = GetCustomFieldsDefinitions().FirstOrDefault(d => d.VisibleName == visibleName)?.ElementKindGuid is Guid kind ? () => Dictionaries.Common(kind) : null
    });

    public object GetCustomFieldValueBySymbol(string symbol, bool displayValue)
    {
        var definition = GetCustomFieldsDefinitions().FirstOrDefault(d => d.Symbol == symbol);
        return definition != null && customFields.TryGetValue(definition.VisibleName, out var field) ? ((IFieldValue)field).GetValue(displayValue) : null;
    }

    // The field of a definition, typed by it.
    private IFieldValue CustomField(CustomFieldDefinition definition) => definition.ElementKindGuid != null
        ? GetDictionaryCustomField<int>(definition.VisibleName)
        : (IFieldValue)typeof(Contractor).GetMethod(nameof(GetCustomField)).MakeGenericMethod(definition.Type).Invoke(this, new object[] { definition.VisibleName });

    private TField GetField<TField>(string visibleName, Func<TField> create) where TField : class
    {
        if (!(customFields.TryGetValue(visibleName, out var field) && field is TField typed))
        {
            customFields[visibleName] = typed = create();
        }
        return typed;
    }
}
