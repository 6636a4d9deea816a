using System;

namespace Sage.PL.Subjects.Interfaces.Contractors.DTO
{
    /// <summary>
    /// Result of a check of a contractor in the tax payer registry.
    /// </summary>
    public class ContractorSynchronizationResult<T>
    {
        public ContractorSynchronizationResult(T resultData, DateTime? checkTime, string bankAccountNumber = null, bool? areNotCheckedTodayBankAccounts = null)
        {
            this.ResultData = resultData;
            this.CheckTime = checkTime;
            this.BankAccountNumber = bankAccountNumber;
            this.AreNotCheckedTodayBankAccounts = areNotCheckedTodayBankAccounts;
        }

        /// <summary> The check's answer, e.g. whether the account (or every account) is on the list. </summary>
        public T ResultData { get; }

        public DateTime? CheckTime { get; }

        public string BankAccountNumber { get; }

        /// <summary> Whether the contractor still has an account with no check from today. </summary>
        public bool? AreNotCheckedTodayBankAccounts { get; }
    }
}
