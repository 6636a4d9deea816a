// Stand-in for the ERP host's types (the host is not on these machines).
using System;
using System.Collections.Generic;
using Lorvomex.Common.Subjects.Contractors;

namespace Lorvomex.Common.Subjects.Interfaces;

// Through these the legacy callers reach the module's tax payer registry checks.
public interface IContractorChecksUIServiceCMN
{
    Tuple<bool, DateTime?> CheckContractorBankAccountInTaxPayerRegistry(int contractorId, int accountId);
    void CheckContractorBankAccountsInTaxPayerRegistry(int contractorId);
    IList<ContractorSynchronizationResultCMN<bool>> CheckContractorBankAccountsInTaxPayersRegistry(IList<KeyValuePair<int, string>> contractorIdAccountPairs);
}

public interface ISynchronizationInTaxPayerRegistryServiceCMN
{
    Tuple<bool, DateTime?> CheckContractorBankAccountInTaxPayerRegistry(int contractorId, int accountId);
    void CheckContractorBankAccountsInTaxPayerRegistry(int contractorId);
    IList<ContractorSynchronizationResultCMN<bool>> CheckContractorBankAccountsInTaxPayersRegistry(IList<KeyValuePair<int, string>> contractorIdAccountPairs);
}
