/*
 * Ties the tax payer registry service to the module's storage: a VAT status lookup returns the
 * registry data with a check time and can then be saved as a check row, and a bank account check
 * asks the registry online or in the flat file for a given day, saves a white-list check row and,
 * when the number belongs to a stored account, updates that account's flag and date. Every
 * account-checking path ends in CheckAccount, which does the registry call, the save and the
 * update in that order. Results can also report whether any of the contractor's accounts stay
 * unchecked today, read again after the update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sage.PL.Subjects.Interfaces.Banking.Services;
using Sage.PL.Subjects.Interfaces.Contractors.DTO;
using Sage.PL.Subjects.Interfaces.Contractors.Repositories;
using Sage.PL.Subjects.Interfaces.Contractors.Services;
using Sage.PL.Subjects.Interfaces.TaxPayer.DTO;
using Sage.PL.Subjects.Interfaces.TaxPayer.Services;

namespace Sage.PL.Subjects.ApplicationLayer.Contractors.Services
{
    /// <summary>
    /// Checks contractors in the tax payer registry, online or in the day's flat file, and saves every check.
    /// The overloads without the flat-file flag and day check online for today.
    /// </summary>
    public class ContractorsSynchronizationService : IContractorsSynchronizationService
    {
        #region Fields

        private readonly ITaxPayerRegistryService taxPayerRegistryService;
        private readonly IContractorsRepository contractorsRepository;
        private readonly IBankAccountsService bankAccountsService;
        private readonly IContractorsBankAccountWhiteListChecksRepository whiteListChecksRepository;
        private readonly IContractorsVatPayerStatusChecksRepository vatPayerStatusChecksRepository;

        #endregion

        #region Constructors

        /// <summary>
        /// All collaborators are injected interfaces; the service keeps no other state, so its
        /// calls do not depend on one another.
        /// </summary>
        public ContractorsSynchronizationService(ITaxPayerRegistryService taxPayerRegistryService, IContractorsRepository contractorsRepository, IBankAccountsService bankAccountsService,
            IContractorsBankAccountWhiteListChecksRepository whiteListChecksRepository, IContractorsVatPayerStatusChecksRepository vatPayerStatusChecksRepository)
        {
            this.taxPayerRegistryService = taxPayerRegistryService;
            this.contractorsRepository = contractorsRepository;
            this.bankAccountsService = bankAccountsService;
            this.whiteListChecksRepository = whiteListChecksRepository;
            this.vatPayerStatusChecksRepository = vatPayerStatusChecksRepository;
        }

        #endregion

        #region VAT status

        public ContractorSynchronizationResult<TaxPayerDataDTO> GetContractorDataFromTaxPayerRegistry(string nip, DateTime? validAt)
        {
            // A null validAt means today; only the date part goes to the registry, so two times of
            // day on the same day ask the same question.
            var data = taxPayerRegistryService.SearchByNip(nip, (validAt ?? DateTime.Now).Date);
            // The check time is taken after the registry call returns.
            return new ContractorSynchronizationResult<TaxPayerDataDTO>(data, DateTime.Now);
        }

        /// <summary> Saved also without a contractor (a NIP checked on its own). </summary>
        public void SaveInTaxPayerStatusChecksRepository(int? contractorId, ContractorSynchronizationResult<TaxPayerDataDTO> result)
        {
            var data = result.ResultData;
            // CheckDate is the registry data's ValidAt, not the day that was asked for; a result
            // without CheckTime is stamped with the current time.
            vatPayerStatusChecksRepository.Add(new VatPayerChecksCardIndexDTO
            {
                ContractorId = contractorId,
                Nip = data.Nip,
                Name = data.Name,
                StatusVat = data.StatusVat,
                Regon = data.Regon,
                CheckDate = data.ValidAt,
                CheckTime = result.CheckTime ?? DateTime.Now,
                RequestId = data.RequestId
            });
        }

        #endregion

        #region Bank accounts

        public ContractorSynchronizationResult<bool> CheckContractorBankAccountInTaxPayerRegistry(int contractorId, int accountId)
        {
            return CheckContractorBankAccountInTaxPayerRegistry(contractorId, accountId, false, DateTime.Now);
        }

        public ContractorSynchronizationResult<bool> CheckContractorBankAccountInTaxPayerRegistry(int contractorId, int accountId, bool flatFile, DateTime checkDate)
        {
            // The account is looked up by id and its stored number is what the registry checks;
            // true makes the result carry the today flag.
            var account = bankAccountsService.GetBankAccount(accountId);
            return CheckAccount(contractorId, contractorsRepository.GetNip(contractorId), account.AccountNo, account, flatFile, checkDate, true);
        }

        public ContractorSynchronizationResult<bool> CheckContractorBankAccountInTaxPayerRegistry(string contractorId, string accountNo, bool flatFile, DateTime checkDate)
        {
            // The contractor id arrives as text and is parsed; accounts match on digits only, so
            // "PL 12 3456" and "123456" are the same account.
            var id = int.Parse(contractorId);
            var account = bankAccountsService.GetContractorBankAccounts(id).FirstOrDefault(a => Digits(a.AccountNo) == Digits(accountNo));
            // Here the given accountNo, not the stored one, goes to the registry; with no matching
            // account only the check row is saved.
            return CheckAccount(id, contractorsRepository.GetNip(id), accountNo, account, flatFile, checkDate, true);
        }

        public ContractorSynchronizationResult<bool> CheckContractorBankAccountsInTaxPayerRegistry(int contractorId)
        {
            return CheckContractorBankAccountsInTaxPayerRegistry(contractorId, false, DateTime.Now);
        }

        /// <summary> ResultData is true when the contractor has accounts and every one of them is on the list. </summary>
        public ContractorSynchronizationResult<bool> CheckContractorBankAccountsInTaxPayerRegistry(int contractorId, bool flatFile, DateTime checkDate)
        {
            var accounts = bankAccountsService.GetContractorBankAccounts(contractorId);
            var nip = contractorsRepository.GetNip(contractorId);
            // Starts false with no accounts, so a contractor without accounts never reports all on
            // the list; otherwise it starts true and results true, false, true give false. Since
            // &= on bool evaluates both sides, every account is still checked and saved.
            var allOnList = accounts.Count > 0;
            foreach (var account in accounts)
                allOnList &= CheckAccount(contractorId, nip, account.AccountNo, account, flatFile, checkDate, false).ResultData;
            // Null where CheckAccount passes the account number, since this result covers all
            // accounts.
            return new ContractorSynchronizationResult<bool>(allOnList, DateTime.Now, null, AreNotCheckedTodayBankAccounts(contractorId));
        }

        public IList<ContractorSynchronizationResult<bool>> CheckContractorsBankAccountsInTaxPayersRegistry(IList<KeyValuePair<int, string>> contractorIdAccountPairs)
        {
            return CheckContractorsBankAccountsInTaxPayersRegistry(contractorIdAccountPairs, false, DateTime.Now);
        }

        public IList<ContractorSynchronizationResult<bool>> CheckContractorsBankAccountsInTaxPayersRegistry(IList<KeyValuePair<int, string>> contractorIdAccountPairs, bool flatFile, DateTime checkDate)
        {
            // Each pair goes through the string overload, its key turned to text and parsed back;
            // results keep the order of the pairs.
            return contractorIdAccountPairs.Select(p => CheckContractorBankAccountInTaxPayerRegistry(p.Key.ToString(), p.Value, flatFile, checkDate)).ToList();
        }

        /// <summary>
        /// Checks one account of the contractor's NIP (read once by the caller), saves the check and sets the account's white-list flag and date
        /// (an account number the contractor has no account for is checked and saved only).
        /// </summary>
        private ContractorSynchronizationResult<bool> CheckAccount(int contractorId, string nip, string accountNo, BankAccount account, bool flatFile, DateTime checkDate, bool withTodayFlag)
        {
            // Only the date part of checkDate goes to the registry.
            var onList = flatFile
                ? taxPayerRegistryService.CheckNipAccountInFlatFile(nip, accountNo, checkDate.Date)
                : taxPayerRegistryService.CheckNipAccount(nip, accountNo, checkDate.Date);
            // One timestamp is used as the saved CheckTime, the account's WhiteListDate and the
            // result's time, so the three agree.
            var checkTime = DateTime.Now;
            whiteListChecksRepository.Add(new WhiteListChecksCardIndexDTO
            {
                ContractorId = contractorId,
                BankAccountId = account?.Id,
                Nip = nip,
                AccountNo = accountNo,
                CheckDate = checkDate.Date,
                CheckTime = checkTime,
                OnWhiteList = onList,
                FlatFile = flatFile
            });
            // Without a stored account there is nothing to update; the saved row has BankAccountId
            // null.
            if (account != null)
                bankAccountsService.SetWhiteList(account.Id, onList, checkTime);
            // The today flag costs one more read of all the contractor's accounts, so the bulk
            // method passes false and reads them once after its loop.
            return new ContractorSynchronizationResult<bool>(onList, checkTime, accountNo, withTodayFlag ? AreNotCheckedTodayBankAccounts(contractorId) : (bool?)null);
        }

        private bool AreNotCheckedTodayBankAccounts(int contractorId)
        {
            // True if any account's WhiteListDate is null or on another day; one account checked
            // now and one never checked gives true. It runs after SetWhiteList, so the account
            // just checked counts as checked today.
            return bankAccountsService.GetContractorBankAccounts(contractorId).Any(a => a.WhiteListDate?.Date != DateTime.Today);
        }

        private static string Digits(string accountNo)
        {
            // Keeps only digit characters, dropping spaces, dashes and letters such as a country
            // prefix.
            return new string(accountNo.Where(char.IsDigit).ToArray());
        }

        #endregion
    }
}
