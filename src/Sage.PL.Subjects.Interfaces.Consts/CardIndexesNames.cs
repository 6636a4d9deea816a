
namespace Sage.PL.Subjects.Interfaces.Consts
{
    /// <summary>
    /// Names of the forms and card indexes that the module's open-form handler serves; read by reflection.
    /// </summary>
    public static class CardIndexesNames
    {
        public const string Contractors = "Kontrahenci";
        public const string SelectContractorBankAccount = "SelectContractorBankAccount";
    }
}
