
namespace Sage.PL.Subjects.Interfaces.Contractors.Permissions
{
    /// <summary>
    /// Permission strings of the contractors card index, in the host's product/permission notation.
    /// </summary>
    public static class ContractorOperations
    {
        public const string ViewCardIndex = "{'Lorvomex':'1001','LorvomexERP':'CMF1001'}";
        public const string ViewContractor = "{'Lorvomex':'1002','LorvomexERP':'CMF1002'}";
        public const string EditContractor = "{'Lorvomex':'1003','LorvomexERP':'CMF1003'}";
        public const string ExportContractors = "{'Lorvomex':'1030','LorvomexERP':'CMF1030'}";
    }
}
