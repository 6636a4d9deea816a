
namespace Sage.PL.Subjects.Interfaces.UserSettingsDefinitions.Sections
{
    /// <summary> How contractors' bank accounts are verified in the tax payer registry. </summary>
    public enum BankAccountVerification
    {
        WebService,
        FlatFile
    }
}
