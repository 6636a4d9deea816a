/*
 * Contract for the registry checks without dialogs. Each bank-account check has an overload with
 * no options and one that adds flatFile and checkDate, the choices the options view models hold.
 * The status check is split in two: GetContractorDataFromTaxPayerRegistry fetches the data and
 * SaveInTaxPayerStatusChecksRepository stores a result. A caller that wants a record therefore
 * runs them in that order.
 */
using System;
using System.Collections.Generic;
using Sage.PL.Subjects.Interfaces.Contractors.DTO;
using Sage.PL.Subjects.Interfaces.TaxPayer.DTO;

namespace Sage.PL.Subjects.Interfaces.Contractors.Services
{
    /// <summary> Checks of contractors in the tax payer registry, each saved in its checks repository. </summary>
    public interface IContractorsSynchronizationService
    {
        ContractorSynchronizationResult<TaxPayerDataDTO> GetContractorDataFromTaxPayerRegistry(string nip, DateTime? validAt);

        /// <summary>
        /// contractorId is nullable, as VatPayerChecksCardIndexDTO.ContractorId is, so a check of a
        /// NIP with no contractor can be stored.
        /// </summary>
        void SaveInTaxPayerStatusChecksRepository(int? contractorId, ContractorSynchronizationResult<TaxPayerDataDTO> result);

        ContractorSynchronizationResult<bool> CheckContractorBankAccountInTaxPayerRegistry(int contractorId, int accountId);

        /// <summary>
        /// flatFile chooses the day's flat file over the online service, the two ways
        /// TaxPayerRegistryService offers.
        /// </summary>
        ContractorSynchronizationResult<bool> CheckContractorBankAccountInTaxPayerRegistry(int contractorId, int accountId, bool flatFile, DateTime checkDate);

        /// <summary>
        /// Takes the contractor id as a string and the account by its number rather than by id.
        /// </summary>
        ContractorSynchronizationResult<bool> CheckContractorBankAccountInTaxPayerRegistry(string contractorId, string accountNo, bool flatFile, DateTime checkDate);

        ContractorSynchronizationResult<bool> CheckContractorBankAccountsInTaxPayerRegistry(int contractorId);

        ContractorSynchronizationResult<bool> CheckContractorBankAccountsInTaxPayerRegistry(int contractorId, bool flatFile, DateTime checkDate);

        IList<ContractorSynchronizationResult<bool>> CheckContractorsBankAccountsInTaxPayersRegistry(IList<KeyValuePair<int, string>> contractorIdAccountPairs);

        /// <summary>
        /// Batch form of the check, with the same flatFile and checkDate options applied to every
        /// pair.
        /// </summary>
        IList<ContractorSynchronizationResult<bool>> CheckContractorsBankAccountsInTaxPayersRegistry(IList<KeyValuePair<int, string>> contractorIdAccountPairs, bool flatFile, DateTime checkDate);
    }
}
