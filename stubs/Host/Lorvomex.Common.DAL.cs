// Stand-in for the ERP host's types (the host is not on these machines).
namespace Lorvomex.Common.DAL;

public static class FDatabase
{
    public static bool Processing { get; set; }
}
