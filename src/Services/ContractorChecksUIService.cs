/*
 * Runs contractor checks against the tax payer registry, first asking the user for options in
 * dialogs and then delegating the check to the synchronization service. Stored user settings and
 * the verification day dialog apply only when the application module code is FKF or HMF. Elsewhere
 * the status check uses the current time, and bank account options are neither loaded nor saved.
 * Two static fields keep the last chosen verification day and the bank account options view model,
 * so choices carry over between calls and across instances. A cancelled dialog makes the public
 * method return null without calling the service.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Sage.PL.App.Interfaces;
using Sage.PL.App.Interfaces.Enums;
using Sage.PL.Common.Interfaces.UserSettings;
using Sage.PL.Subjects.ApplicationLayer.Contractors.ViewModels;
using Sage.PL.Subjects.Interfaces.Contractors.DTO;
using Sage.PL.Subjects.Interfaces.Contractors.Services;
using Sage.PL.Subjects.Interfaces.TaxPayer.DTO;
using Sage.PL.Subjects.Interfaces.UserSettingsDefinitions.Sections;
using Sage.PL.Subjects.ViewLayer.Options;

namespace Sage.PL.Forte.Subjects.Module.Services
{
    /// <summary>
    /// Service provide user interface for users-checks e.g. of contractors 
    /// </summary>
    public class ContractorChecksUIService : IContractorChecksUIService
    {
        #region Fields

        private readonly IContractorsSynchronizationService contractorsSynchronizationService;
        private readonly IShellNavigator shellNavigator;
        private readonly IApplicationInfo applicationInfo;
        private readonly IUserSettingsService userSettingsService;

        /// <summary> Set to keep last using of option during internal use. </summary>
        private static DateTime _VerificationDay = DateTime.Now;

        /// <summary> Instance of option </summary>
        private static CheckContractorBankAccounstInTaxPayerRegistryOptionsViewModel _CheckContractorBankAccounstInTaxPayerRegistryOptionsViewModel = new CheckContractorBankAccounstInTaxPayerRegistryOptionsViewModel();

        #endregion


        #region Constructors

        public ContractorChecksUIService(IContractorsSynchronizationService contractorsSynchronizationService, IShellNavigator shellNavigator, IApplicationInfo applicationInfo, IUserSettingsService userSettingsService)
        {
            this.contractorsSynchronizationService = contractorsSynchronizationService;
            this.shellNavigator = shellNavigator;
            this.applicationInfo = applicationInfo;
            this.userSettingsService = userSettingsService;
        }

        #endregion


        #region Operations

        /// <summary>
        /// Return true if calling application is FOR accounting or FK & HR module (while they are calling form Contractors engine)
        /// </summary>
        private bool IsBusinessModuleContextCall()
        {
            //FOR accountign or FK OR HR system is calling external system (to e.g. check contracor status in tax registry)
            return (applicationInfo.ModuleCode.Equals("FKF", StringComparison.InvariantCultureIgnoreCase) ||
                    applicationInfo.ModuleCode.Equals("HMF", StringComparison.InvariantCultureIgnoreCase));
        }
        /// <summary>
        /// Configure option with dialog - returning required day (by configure option with user dialog e.g.)
        /// </summary>
        private DateTime? _ConfigureCheckContractorStatusInTaxPayerRegistry()
        {
            //option only avaliable when user is calling system in system context (like FOR accounting)
            if (IsBusinessModuleContextCall() == false)
                return DateTime.Now;

            // A new view model is made on each call and seeded with the last confirmed day, or
            // with the time the type was first used, so the dialog opens on the previous choice.
            var optionsViewModel = new CheckContractorStatusInTaxPayerRegistryOptionsViewModel();
            optionsViewModel.VerificationDay = _VerificationDay;
            var view = new CheckContractorStatusInTaxPayerRegistryOptionsView(optionsViewModel);
            // Comparing with true treats both false and null from ShowDialog as a cancel, which
            // returns null and stops the check.
            if (shellNavigator.ShowDialog(view, "Weryfikacja statusu podatnika", WindowLayoutType.PopupMedium) == true)
            {
                // Only the date part is kept and remembered. For example, a value of 15:30 on some
                // day becomes midnight of that day, both for this call and for the next dialog.
                return _VerificationDay = optionsViewModel.VerificationDay.Date;
            }
            else
                return null;
        }
        /// <summary>
        /// Configure user setting with dialog - setting globals in option
        /// </summary>
		private CheckContractorBankAccounstInTaxPayerRegistryOptionsViewModel _ConfigureCheckContractorBankAccountInTaxPayerRegistry(bool configure = false)
        {
            // Both stay null outside FKF/HMF or when no settings or section are found, and
            // verificationSection later decides whether confirmed choices are saved.
            Sage.PL.Common.Interfaces.UserSettings.Category settings = null;
            ContractorBankAccountsVerification verificationSection = null;
            //for all the same option for all - usersettings only for FK and HR system
            var isBusinessModuleContextCall = IsBusinessModuleContextCall();
            if (isBusinessModuleContextCall)
            {
                settings = userSettingsService.GetApplicationUserSettings();
                if (settings != null)
                {
                    verificationSection = settings.GetSection<ContractorBankAccountsVerification>();
                    if (verificationSection != null)
                    {
                        // A stored WebService method sets OnlineService, FlatFile sets FlatFile,
                        // and any other stored value leaves both false.
                        _CheckContractorBankAccounstInTaxPayerRegistryOptionsViewModel.OnlineService = verificationSection.VerificationMethod == BankAccountVerification.WebService;
                        _CheckContractorBankAccounstInTaxPayerRegistryOptionsViewModel.FlatFile = verificationSection.VerificationMethod == BankAccountVerification.FlatFile;
                        _CheckContractorBankAccounstInTaxPayerRegistryOptionsViewModel.DontShowThisDialog = verificationSection.DoNotShowDialogWithOptions;
                    }
                }
            }
            // The opt-out checkbox is shown only where it can be saved. Elsewhere the flag keeps
            // whatever the shared view model already holds.
            _CheckContractorBankAccounstInTaxPayerRegistryOptionsViewModel.IsDontShowThisDialogVisible = isBusinessModuleContextCall;
            // The dialog is skipped only when it is not forced and the opt-out flag is set. For
            // example, an FKF user with DoNotShowDialogWithOptions gets the stored method at once.
            if (configure || !_CheckContractorBankAccounstInTaxPayerRegistryOptionsViewModel.DontShowThisDialog)
            {
                // The view is given the shared static view model itself, so confirmed choices
                // remain for later calls even where they cannot be saved.
                var view = new CheckContractorBankAccounstInTaxPayerRegistryOptionsView(_CheckContractorBankAccounstInTaxPayerRegistryOptionsViewModel);
                if (shellNavigator.ShowDialog(view, "Weryfikacja rachunków bankowych kontrahenta", WindowLayoutType.PopupMedium) == true)
                {
                    if(verificationSection != null)
                    {
						// OnlineService alone decides the saved method; when it is false the
						// choice is stored as FlatFile.
						verificationSection.VerificationMethod.Value = _CheckContractorBankAccounstInTaxPayerRegistryOptionsViewModel.OnlineService ? BankAccountVerification.WebService : BankAccountVerification.FlatFile;
						verificationSection.DoNotShowDialogWithOptions.Value = _CheckContractorBankAccounstInTaxPayerRegistryOptionsViewModel.DontShowThisDialog;
                        // settings is non-null whenever verificationSection is, so the whole
                        // loaded category can be saved here.
                        userSettingsService.Save(settings);
                    }                   
                }
                else
                    return null;
            }
            
            // Callers read FlatFile from this shared instance. A non-null return means the dialog
            // was either confirmed or skipped.
            return _CheckContractorBankAccounstInTaxPayerRegistryOptionsViewModel;

        }

        public ContractorSynchronizationResult<TaxPayerDataDTO> CheckContractorStatusInTaxPayerRegistry(string nip, int? contractorId, DateTime? validAt)
        {
            // A date supplied by the caller skips the dialog; outside FKF/HMF the current date and
            // time are used instead.
            if (validAt.HasValue == false) validAt = _ConfigureCheckContractorStatusInTaxPayerRegistry();
            ContractorSynchronizationResult<TaxPayerDataDTO> result = null;
            if (validAt.HasValue)
            {
                // The lookup and the save run only when a date is present. The result is stored as
                // returned, with contractorId possibly null.
                result = contractorsSynchronizationService.GetContractorDataFromTaxPayerRegistry(nip, validAt);
                contractorsSynchronizationService.SaveInTaxPayerStatusChecksRepository(contractorId, result);
            }

            return result;

        }

        public ContractorSynchronizationResult<bool> CheckContractorBankAccountsInTaxPayerRegistry(int contractorId)
        {
            ContractorSynchronizationResult<bool> result = null;
            var options = _ConfigureCheckContractorBankAccountInTaxPayerRegistry();
            if(options != null)
            {
                // FlatFile chooses the registry source for the service. The check time is always
                // the current moment, not the day picked for status checks.
                result = contractorsSynchronizationService.CheckContractorBankAccountsInTaxPayerRegistry(contractorId, options.FlatFile, DateTime.Now);
            }
            return result;
        }

        public ContractorSynchronizationResult<bool> CheckContractorBankAccountInTaxPayerRegistry(int contractorId, int accountId)
        {
            ContractorSynchronizationResult<bool> result = null;
            var options = _ConfigureCheckContractorBankAccountInTaxPayerRegistry();
            if (options != null)
            {
                // Same pattern as above, for a single account given by its id.
                result = contractorsSynchronizationService.CheckContractorBankAccountInTaxPayerRegistry(contractorId, accountId, options.FlatFile, DateTime.Now);
            }
            return result;
        }
        public ContractorSynchronizationResult<bool> CheckContractorBankAccountInTaxPayerRegistry(string contractorId, string accountNo)
        {
            ContractorSynchronizationResult<bool> result = null;
            var options = _ConfigureCheckContractorBankAccountInTaxPayerRegistry();
            if (options != null)
            {
                // This overload takes the contractor and the account as strings and passes them on
                // unchanged.
                result = contractorsSynchronizationService.CheckContractorBankAccountInTaxPayerRegistry(contractorId, accountNo, options.FlatFile, DateTime.Now);
            }
            return result;
        }
        public IList<ContractorSynchronizationResult<bool>> CheckContractorsBankAccountsInTaxPayersRegistry(IList<KeyValuePair<int, string>> contractorIdAccountPairs)
        {
            IList<ContractorSynchronizationResult<bool>> result = null;
            var options = _ConfigureCheckContractorBankAccountInTaxPayerRegistry();
            if (options != null)
            {
                // One options dialog covers the whole batch, so every pair is checked against the
                // same source.
                result = contractorsSynchronizationService.CheckContractorsBankAccountsInTaxPayersRegistry(contractorIdAccountPairs, options.FlatFile, DateTime.Now);
            }
            return result;
        }

        public bool ConfigureCheckContractorBankAccountInTaxPayerRegistry()
        {
            // Passing true forces the dialog even when the user opted out, so the result is true
            // only when the dialog is confirmed.
            return _ConfigureCheckContractorBankAccountInTaxPayerRegistry(true) != null;
        }

        #endregion
    }
}
