/*
 * Contract for storing one record of a VAT-status check.
 */
using Sage.PL.Subjects.Interfaces.Contractors.DTO;

namespace Sage.PL.Subjects.Interfaces.Contractors.Repositories
{
    public interface IContractorsVatPayerStatusChecksRepository
    {
        void Add(VatPayerChecksCardIndexDTO check);
    }
}
