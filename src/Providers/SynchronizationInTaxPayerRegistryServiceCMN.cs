/*
 * Exposes the contractors synchronization service through the CMN interface with no user
 * interface. Each method forwards straight to that service, with no option dialog in between, and
 * converts the DTO results into tuples or CMN result objects. The only state is the service
 * reference set in the constructor.
 */
using System;
using System.Collections.Generic;
using Sage.PL.Subjects.Interfaces.Contractors.Services;
using Lorvomex.Common.Subjects.Contractors;
using Lorvomex.Common.Subjects.Interfaces;

namespace Sage.PL.Forte.Subjects.Module.Providers
{
    public class SynchronizationInTaxPayerRegistryServiceCMN : ISynchronizationInTaxPayerRegistryServiceCMN
    {
        #region Fields
        private IContractorsSynchronizationService contractorsSynchronizationService;
        #endregion

        #region Constructor
        public SynchronizationInTaxPayerRegistryServiceCMN(IContractorsSynchronizationService contractorsSynchronizationService)
        {
            this.contractorsSynchronizationService = contractorsSynchronizationService;
        }
        #endregion

        #region Methods
        public Tuple<bool, DateTime?> CheckContractorBankAccountInTaxPayerRegistry(int contractorId, int accountId)
        {
            var result = contractorsSynchronizationService.CheckContractorBankAccountInTaxPayerRegistry(contractorId, accountId);
            // A null from the service stays null; otherwise only the boolean outcome and the check
            // time are kept.
            return result == null ? null : new Tuple<bool, DateTime?>(result.ResultData, result.CheckTime);
        }

        public void CheckContractorBankAccountsInTaxPayerRegistry(int contractorId)
        {
            // The synchronization call's return value is dropped, so this method reports nothing
            // back.
            contractorsSynchronizationService.CheckContractorBankAccountsInTaxPayerRegistry(contractorId);
        }

        public IList<ContractorSynchronizationResultCMN<bool>> CheckContractorBankAccountsInTaxPayersRegistry(IList<KeyValuePair<int, string>> contractorIdAccountPairs)
        {
            // The fully qualified DTO type is the source result class, which differs from the CMN
            // result class built below.
            IList<Sage.PL.Subjects.Interfaces.Contractors.DTO.ContractorSynchronizationResult<bool>> results = contractorsSynchronizationService.CheckContractorsBankAccountsInTaxPayersRegistry(contractorIdAccountPairs);
            if (results == null) return null;
            var list = new List<ContractorSynchronizationResultCMN<bool>>();
            // Copies the four fields of each item into a new CMN result, keeping the order; an
            // empty input list gives an empty output list.
            foreach (var item in results)
                list.Add(new ContractorSynchronizationResultCMN<bool>(item.ResultData, item.BankAccountNumber, item.AreNotCheckedTodayBankAccounts, item.CheckTime));
            return list;
        }
        #endregion
    }
}
