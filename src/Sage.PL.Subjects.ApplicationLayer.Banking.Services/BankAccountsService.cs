/*
 * Reads and updates contractors' bank accounts through SqlQuery: both readers share one column
 * list and one record mapper and differ only in the WHERE clause, while the writer touches only
 * one account's white-list flag and date. ContractorsSynchronizationService uses these calls to
 * find the accounts to check and to record each check's outcome on the account.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Sage.PL.Forte.Subjects.DAL;
using Sage.PL.Subjects.Interfaces.Banking.Services;
using Sage.PL.Subjects.Interfaces.Contractors.DTO;

namespace Sage.PL.Subjects.ApplicationLayer.Banking.Services
{
    /// <summary> Contractors' bank accounts (SSCommon.STContractorBankAccounts) and their white-list state. </summary>
    public class BankAccountsService : IBankAccountsService
    {
        #region Fields

        /// <summary>
        /// Ends with a space so a WHERE clause can be appended directly.
        /// </summary>
        private const string SelectAccounts = "SELECT id, Guid, ContractorId, AccountNo, IsElectronic, IsActive, IsVatAccount, WhiteList, WhiteListDate FROM SSCommon.STContractorBankAccounts ";

        #endregion

        #region Operations

        public IList<BankAccount> GetContractorBankAccounts(int contractorId)
        {
            // Ordered by id so accounts come back in the same order on every call; a contractor
            // with no accounts gives an empty list.
            return SqlQuery.Read(SelectAccounts + "WHERE ContractorId = @contractorId ORDER BY id", Map, "@contractorId", contractorId);
        }

        public BankAccount GetBankAccount(int accountId)
        {
            // An unknown id gives null through FirstOrDefault.
            return SqlQuery.Read(SelectAccounts + "WHERE id = @id", Map, "@id", accountId).FirstOrDefault();
        }

        public void SetWhiteList(int accountId, bool whiteList, DateTime whiteListDate)
        {
            // An id with no row updates nothing; the row count from SqlQuery.Execute is not used.
            SqlQuery.Execute("UPDATE SSCommon.STContractorBankAccounts SET WhiteList = @whiteList, WhiteListDate = @whiteListDate WHERE id = @id",
                "@whiteList", whiteList, "@whiteListDate", whiteListDate, "@id", accountId);
        }

        /// <summary>
        /// Only WhiteListDate is nullable; the other columns read a NULL as the type's default,
        /// e.g. false or 0.
        /// </summary>
        private static BankAccount Map(IDataRecord r)
        {
            return new BankAccount
            {
                Id = r.Get<int>("id"),
                Guid = r.Get<Guid>("Guid"),
                ContractorId = r.Get<int>("ContractorId"),
                AccountNo = r.Get<string>("AccountNo"),
                IsElectronic = r.Get<bool>("IsElectronic"),
                IsActive = r.Get<bool>("IsActive"),
                IsVatAccount = r.Get<bool>("IsVatAccount"),
                WhiteList = r.Get<bool>("WhiteList"),
                WhiteListDate = r.Get<DateTime?>("WhiteListDate")
            };
        }

        #endregion
    }
}
