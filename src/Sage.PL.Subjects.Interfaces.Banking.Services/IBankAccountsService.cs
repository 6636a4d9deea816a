/*
 * Declares reading a contractor's bank accounts or one account by its id, and recording an
 * account's white-list state together with its date.
 */
using System;
using System.Collections.Generic;
using Sage.PL.Subjects.Interfaces.Contractors.DTO;

namespace Sage.PL.Subjects.Interfaces.Banking.Services
{
    /// <summary> Contractors' bank accounts and their white-list state. </summary>
    public interface IBankAccountsService
    {
        IList<BankAccount> GetContractorBankAccounts(int contractorId);

        BankAccount GetBankAccount(int accountId);

        void SetWhiteList(int accountId, bool whiteList, DateTime whiteListDate);
    }
}
