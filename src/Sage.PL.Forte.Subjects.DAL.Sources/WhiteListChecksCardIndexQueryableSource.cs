/*
 * Reads every saved white-list check from SSCommon.STBankAccountWhiteListChecks, joined to
 * SSCommon.STContractors for the contractor's name, and maps each record to a
 * WhiteListChecksCardIndexDTO. These are the rows that CheckAccount in
 * ContractorsSynchronizationService saves through the white-list checks repository.
 */
using System;
using System.Collections.Generic;
using Sage.PL.Common.Interfaces.CardIndex;
using Sage.PL.Subjects.Interfaces.Contractors.DTO;

namespace Sage.PL.Forte.Subjects.DAL.Sources
{
    /// <summary> Rows of the card index of saved bank account white-list checks, newest first. </summary>
    public class WhiteListChecksCardIndexQueryableSource : ICardIndexQueryableSource<WhiteListChecksCardIndexDTO>
    {
        public IEnumerable<WhiteListChecksCardIndexDTO> GetData()
        {
            // BankAccountId is nullable because a number the contractor has no stored account for
            // is saved without one; ContractorId is read as int, so a NULL would become 0. Equal
            // CheckTime values fall back to id descending.
            return SqlQuery.Read("SELECT w.id AS Id, w.ContractorId, c.Name AS ContractorName, w.BankAccountId, w.Nip, w.AccountNo, w.CheckDate, w.CheckTime, w.OnWhiteList, w.FlatFile " +
                "FROM SSCommon.STBankAccountWhiteListChecks w LEFT JOIN SSCommon.STContractors c ON c.id = w.ContractorId ORDER BY w.CheckTime DESC, w.id DESC", r => new WhiteListChecksCardIndexDTO
            {
                Id = r.Get<int>("Id"),
                ContractorId = r.Get<int>("ContractorId"),
                ContractorName = r.Get<string>("ContractorName"),
                BankAccountId = r.Get<int?>("BankAccountId"),
                Nip = r.Get<string>("Nip"),
                AccountNo = r.Get<string>("AccountNo"),
                CheckDate = r.Get<DateTime>("CheckDate"),
                CheckTime = r.Get<DateTime>("CheckTime"),
                OnWhiteList = r.Get<bool>("OnWhiteList"),
                FlatFile = r.Get<bool>("FlatFile")
            });
        }
    }
}
