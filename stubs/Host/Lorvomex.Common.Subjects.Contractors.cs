// Stand-in for the ERP host's types (the host is not on these machines).
using System;
using System.ComponentModel;

namespace Lorvomex.Common.Subjects.Contractors;

public class CancelContractorChangingEventArgs : CancelEventArgs { }

public class ContractorSynchronizationResultCMN<T>
{
    public ContractorSynchronizationResultCMN(T resultData, string bankAccountNumber, bool? areNotCheckedTodayBankAccounts, DateTime? checkTime)
    {
        this.ResultData = resultData;
        this.BankAccountNumber = bankAccountNumber;
        this.AreNotCheckedTodayBankAccounts = areNotCheckedTodayBankAccounts;
        this.CheckTime = checkTime;
    }

    public T ResultData { get; }
    public string BankAccountNumber { get; }
    public bool? AreNotCheckedTodayBankAccounts { get; }
    public DateTime? CheckTime { get; }
}
