/*
 * Writes one row per bank account white-list check to SSCommon.STBankAccountWhiteListChecks with a
 * single INSERT through SqlQuery.Execute; a null BankAccountId, from a number matching no stored
 * account, is sent as database NULL.
 */
using Sage.PL.Subjects.Interfaces.Contractors.DTO;
using Sage.PL.Subjects.Interfaces.Contractors.Repositories;

namespace Sage.PL.Forte.Subjects.DAL.Repositories
{
    /// <summary> Saved checks of contractors' bank accounts on the registry's white list. </summary>
    public class ContractorsBankAccountWhiteListChecksRepository : IContractorsBankAccountWhiteListChecksRepository
    {
        public void Add(WhiteListChecksCardIndexDTO check)
        {
            // Names and values go as pairs in the same order as the column list; the row's id is
            // not given here.
            SqlQuery.Execute("INSERT INTO SSCommon.STBankAccountWhiteListChecks (ContractorId, BankAccountId, Nip, AccountNo, CheckDate, CheckTime, OnWhiteList, FlatFile) " +
                "VALUES (@contractorId, @bankAccountId, @nip, @accountNo, @checkDate, @checkTime, @onWhiteList, @flatFile)",
                "@contractorId", check.ContractorId, "@bankAccountId", check.BankAccountId, "@nip", check.Nip, "@accountNo", check.AccountNo,
                "@checkDate", check.CheckDate, "@checkTime", check.CheckTime, "@onWhiteList", check.OnWhiteList, "@flatFile", check.FlatFile);
        }
    }
}
