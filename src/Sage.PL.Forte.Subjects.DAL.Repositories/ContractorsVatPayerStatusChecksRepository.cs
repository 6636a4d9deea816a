/*
 * Saves one VAT status check as a row of SSCommon.STVatPayerStatusChecks with a single
 * parameterized INSERT through SqlQuery.Execute; VatPayerChecksCardIndexQueryableSource reads the
 * same table.
 */
using Sage.PL.Subjects.Interfaces.Contractors.DTO;
using Sage.PL.Subjects.Interfaces.Contractors.Repositories;

namespace Sage.PL.Forte.Subjects.DAL.Repositories
{
    /// <summary> Saved checks of tax payers' VAT status. </summary>
    public class ContractorsVatPayerStatusChecksRepository : IContractorsVatPayerStatusChecksRepository
    {
        public void Add(VatPayerChecksCardIndexDTO check)
        {
            // ContractorId may be null for a NIP checked without a contractor; SqlQuery sends it
            // as database NULL.
            SqlQuery.Execute("INSERT INTO SSCommon.STVatPayerStatusChecks (ContractorId, Nip, Name, StatusVat, Regon, CheckDate, CheckTime, RequestId) " +
                "VALUES (@contractorId, @nip, @name, @statusVat, @regon, @checkDate, @checkTime, @requestId)",
                "@contractorId", check.ContractorId, "@nip", check.Nip, "@name", check.Name, "@statusVat", check.StatusVat, "@regon", check.Regon,
                "@checkDate", check.CheckDate, "@checkTime", check.CheckTime, "@requestId", check.RequestId);
        }
    }
}
