// Stand-in for the ERP host (the host is not on these machines): the database, the logged-on user, permissions, the application and its modules.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;
using Lorvomex.Common.PrismLayer;
using Sage.PL.App.Interfaces;
using Sage.PL.Common.SQL.DAL;
using Sage.PL.Database.Interfaces;
using Sage.PL.Users.Interfaces.Repositories;
using Sage.PL.Users.Interfaces.Services;

namespace Host.Services
{
    internal static class Settings
    {
        public static string Get(string key) => ConfigurationManager.AppSettings[key];

        // A setting that lists values separated by ';'.
        public static string[] List(string key) =>
            (Get(key) ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(v => v.Trim()).Where(v => v != "").ToArray();
    }

    public class DatabaseManager : IDatabaseManager
    {
        public event EventHandler<DatabaseEventArgs> DatabaseOpened;
        public event EventHandler<DatabaseEventArgs> DatabaseClosed;

        // Connects once to the database of the SA connection string, so that a database that does not answer stops here.
        public void Open()
        {
            using (var connection = new SqlConnection(ConnectionStringSupplier.SAConnectionString))
                connection.Open();
            DatabaseOpened?.Invoke(this, new DatabaseEventArgs());
        }

        public void Close()
        {
            DatabaseClosed?.Invoke(this, new DatabaseEventArgs());
        }
    }

    // The user of the UserLogin and UserId settings.
    public class LoginService : ILoginService
    {
        public event EventHandler UserLoggedOn;
        public event EventHandler UserLoggedOff;

        public User CurrentUser { get; private set; }

        public bool IsUserLoggedOn() => CurrentUser != null;

        public void LogOn()
        {
            CurrentUser = new User { Id = int.Parse(Settings.Get("UserId")), Login = Settings.Get("UserLogin") };
            UserLoggedOn?.Invoke(this, EventArgs.Empty);
        }

        public void LogOff()
        {
            UserLoggedOff?.Invoke(this, EventArgs.Empty);
            CurrentUser = null;
        }
    }

    // The user holds the permissions listed in the Permissions setting.
    public class PermissionsManager : IPermissionsManager, IPermissionsRepository
    {
        public event EventHandler<PermissionsChangedEventArgs> PermissionsChanged;

        public bool SafeVerifyAccess(string permission) => Settings.List("Permissions").Contains(permission);
    }

    public class ApplicationInfo : IApplicationInfo
    {
        public string ModuleCode => Settings.Get("ModuleCode") ?? "";
    }

    public class ModulesContainer : IModulesContainer
    {
        public List<PrismBaseModule> Modules { get; } = new();

        public void Register(PrismBaseModule module) => Modules.Add(module);
    }
}
