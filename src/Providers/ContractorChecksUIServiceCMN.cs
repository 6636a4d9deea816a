/*
 * Adapts the UI contractor checks service to the CMN interface by forwarding each call and turning
 * its results into tuples or CMN result objects. A null result from the wrapped service, such as
 * after a cancelled options dialog, is passed out as null. The only state is the service reference
 * given to the constructor.
 */
using System;
using System.Collections.Generic;
using Sage.PL.Subjects.Interfaces.Contractors.Services;
using Lorvomex.Common.Subjects.Contractors;
using Lorvomex.Common.Subjects.Interfaces;

namespace Sage.PL.Forte.Subjects.Module.Providers
{
    /// <summary>
    /// Service provide user interface for users-checks e.g. of contractors 
    /// </summary>
    public class ContractorChecksUIServiceCMN : IContractorChecksUIServiceCMN
    {
        #region Fields

        private Sage.PL.Subjects.Interfaces.Contractors.Services.IContractorChecksUIService contractorChecksUIService;

        #endregion

        #region Constructors

        public ContractorChecksUIServiceCMN(Sage.PL.Subjects.Interfaces.Contractors.Services.IContractorChecksUIService contractorChecksUIService)
        {
            this.contractorChecksUIService = contractorChecksUIService;
        }

        #endregion


        #region Operations

        public Tuple<bool, DateTime?> CheckContractorBankAccountInTaxPayerRegistry(int contractorId, int accountId)
        {
            var result = contractorChecksUIService.CheckContractorBankAccountInTaxPayerRegistry(contractorId, accountId);
            // Only ResultData and CheckTime are carried over; a false outcome still gives a
            // non-null tuple, so null means no check took place.
            return result == null ? null : new Tuple<bool, DateTime?>(result.ResultData, result.CheckTime);
        }

        public void CheckContractorBankAccountsInTaxPayerRegistry(int contractorId)
        {
            // The wrapped call's result is not returned, so callers get no outcome from this
            // method.
            contractorChecksUIService.CheckContractorBankAccountsInTaxPayerRegistry(contractorId);
        }

        public IList<ContractorSynchronizationResultCMN<bool>> CheckContractorBankAccountsInTaxPayersRegistry(IList<KeyValuePair<int, string>> contractorIdAccountPairs)
        {
            var results = contractorChecksUIService.CheckContractorsBankAccountsInTaxPayersRegistry(contractorIdAccountPairs);
            if (results == null) return null;
            var list = new List<ContractorSynchronizationResultCMN<bool>>();
            // Builds one CMN result per returned item in the same order; an empty result list
            // gives an empty list, not null.
            foreach (var item in results)
                list.Add(new ContractorSynchronizationResultCMN<bool>(item.ResultData, item.BankAccountNumber, item.AreNotCheckedTodayBankAccounts, item.CheckTime));
            return list;
        }
        #endregion
    }
}
