// Stand-in for the ERP host's types (the host is not on these machines).
using System;

namespace Sage.PL.Users.Interfaces.Services;

public class User
{
    public int Id { get; set; }
    public string Login { get; set; }
}

public interface ILoginService
{
    event EventHandler UserLoggedOn;
    event EventHandler UserLoggedOff;
    User CurrentUser { get; }
    bool IsUserLoggedOn();
}

public interface IPermissionsManager
{
    bool SafeVerifyAccess(string permission);
}
