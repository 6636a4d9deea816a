// Stand-in for the ERP host's types (the host is not on these machines).
using System;

namespace Sage.PL.Database.Interfaces;

public interface IDatabaseManager
{
    event EventHandler<DatabaseEventArgs> DatabaseOpened;
    event EventHandler<DatabaseEventArgs> DatabaseClosed;
}

public class DatabaseEventArgs : EventArgs { }
