// Stand-in for the ERP host's types (the host is not on these machines).
namespace Sage.PL.Common.Metadata.API.Extensions;

public static class XPathExtensions
{
    public static string JoinWithRoot(string path) => "/" + path;
}
