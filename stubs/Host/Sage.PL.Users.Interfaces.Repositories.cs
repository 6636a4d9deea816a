// Stand-in for the ERP host's types (the host is not on these machines).
using System;
using System.Collections.Generic;

namespace Sage.PL.Users.Interfaces.Repositories;

public interface IPermissionsRepository
{
    event EventHandler<PermissionsChangedEventArgs> PermissionsChanged;
}

public class PermissionsChangedEventArgs : EventArgs
{
    public PermissionsChangedEventArgs(IDictionary<int, object> usersChangedPermissionsDictionary)
    {
        this.UsersChangedPermissionsDictionary = usersChangedPermissionsDictionary;
    }

    // Keyed by user id.
    public IDictionary<int, object> UsersChangedPermissionsDictionary { get; }
}
