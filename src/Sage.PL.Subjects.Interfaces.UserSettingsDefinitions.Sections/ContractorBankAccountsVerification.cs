using Sage.PL.Common.Interfaces.UserSettings;

namespace Sage.PL.Subjects.Interfaces.UserSettingsDefinitions.Sections
{
    /// <summary>
    /// User-settings section with the chosen way of verifying bank accounts and the "don't show again" flag.
    /// </summary>
    public class ContractorBankAccountsVerification
    {
        public SettingValue<BankAccountVerification> VerificationMethod { get; } = new SettingValue<BankAccountVerification> { Value = BankAccountVerification.WebService };

        public SettingValue<bool> DoNotShowDialogWithOptions { get; } = new SettingValue<bool>();
    }
}
