// Stand-in for the ERP host's types (the host is not on these machines).
// No type of this namespace is used; the placeholder only lets its using directive compile.
namespace Sage.PL.Common.Metadata.API.Repositories;

internal static class NamespacePlaceholder { }
