using System;

namespace Sage.PL.Subjects.Interfaces.Contractors.DTO
{
    /// <summary> One saved check of a bank account on the registry's white list; a row of its card index. </summary>
    public class WhiteListChecksCardIndexDTO
    {
        public int Id { get; set; }
        public int ContractorId { get; set; }
        public string ContractorName { get; set; }
        public int? BankAccountId { get; set; }
        public string Nip { get; set; }
        public string AccountNo { get; set; }
        public DateTime CheckDate { get; set; }
        public DateTime CheckTime { get; set; }
        public bool OnWhiteList { get; set; }
        public bool FlatFile { get; set; }
    }
}
