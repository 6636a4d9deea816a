// Stand-in for the ERP host's types (the host is not on these machines).
using System;
using System.Collections;
using System.Configuration;

namespace Sage.PL.Common.SQL.DAL;

public static class ConnectionStringSupplier
{
    public static string SAConnectionString => ConfigurationManager.ConnectionStrings["SA"]?.ConnectionString;
}

public class CardIndexSQLViewRefresher
{
    public string CardIndexName { get; private set; }
    public Guid Guid { get; private set; }
    public int RefreshInterval { get; private set; }

    public void Init(string cardIndexName, Guid guid, int refreshInterval)
    {
        this.CardIndexName = cardIndexName;
        this.Guid = guid;
        this.RefreshInterval = refreshInterval;
    }
}

// The host's server-mode grid reads its rows through GetData.
public interface IServerModeQueryableSource
{
    IEnumerable GetData();
}
