/*
 * Contract for the registry checks that go through the user's options dialogs. The bank-account
 * overloads differ by target: one account by ids, all accounts of one contractor, one account by
 * number, or a batch of contractor-account pairs.
 */
using System;
using System.Collections.Generic;
using Sage.PL.Subjects.Interfaces.Contractors.DTO;
using Sage.PL.Subjects.Interfaces.TaxPayer.DTO;

namespace Sage.PL.Subjects.Interfaces.Contractors.Services
{
    /// <summary> Checks of contractors in the tax payer registry with the user's options dialogs. </summary>
    public interface IContractorChecksUIService
    {
        ContractorSynchronizationResult<TaxPayerDataDTO> CheckContractorStatusInTaxPayerRegistry(string nip, int? contractorId, DateTime? validAt);

        ContractorSynchronizationResult<bool> CheckContractorBankAccountsInTaxPayerRegistry(int contractorId);

        ContractorSynchronizationResult<bool> CheckContractorBankAccountInTaxPayerRegistry(int contractorId, int accountId);

        /// <summary>
        /// Unlike the overload above, this one takes the contractor id as a string and the account
        /// by its number.
        /// </summary>
        ContractorSynchronizationResult<bool> CheckContractorBankAccountInTaxPayerRegistry(string contractorId, string accountNo);

        /// <summary>
        /// Takes pairs of an int contractor id and a string, and gives back a list of results for
        /// them.
        /// </summary>
        IList<ContractorSynchronizationResult<bool>> CheckContractorsBankAccountsInTaxPayersRegistry(IList<KeyValuePair<int, string>> contractorIdAccountPairs);

        bool ConfigureCheckContractorBankAccountInTaxPayerRegistry();
    }
}
