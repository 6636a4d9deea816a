// Stand-in for the ERP host's types (the host is not on these machines).
// No type of this namespace is used; it exists through its child namespaces (DAL, PrismLayer, Subjects, ...).
namespace Lorvomex.Common;
