/*
 * Contract for storing one record of a white-list bank account check.
 */
using Sage.PL.Subjects.Interfaces.Contractors.DTO;

namespace Sage.PL.Subjects.Interfaces.Contractors.Repositories
{
    public interface IContractorsBankAccountWhiteListChecksRepository
    {
        void Add(WhiteListChecksCardIndexDTO check);
    }
}
