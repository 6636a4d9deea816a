// Stand-in for the ERP host's types (the host is not on these machines).
using System;
using System.Collections.Generic;

namespace Sage.PL.Common.Interfaces.UserSettings;

public interface IUserSettingsService
{
    Category GetApplicationUserSettings();
    void Save(Category settings);
}

// One category of user settings: sections by type, plus loose values by name.
public class Category
{
    private readonly Dictionary<Type, object> sections = new Dictionary<Type, object>();

    public Dictionary<string, object> Values { get; } = new Dictionary<string, object>();

    public T GetSection<T>() where T : class
    {
        if (!sections.TryGetValue(typeof(T), out var section))
        {
            sections[typeof(T)] = section = Activator.CreateInstance(typeof(T));
        }
        return (T)section;
    }
}

public class SettingValue<T>
{
    public T Value { get; set; }

    public static implicit operator T(SettingValue<T> s) => s.Value;
}
