
/*
 * Contract for looking up a contractor's NIP by the contractor's id.
 */
namespace Sage.PL.Subjects.Interfaces.Contractors.Repositories
{
    public interface IContractorsRepository
    {
        string GetNip(int contractorId);
    }
}
