using System;

namespace Sage.PL.Subjects.Interfaces.Contractors.DTO
{
    /// <summary> One saved check of a tax payer's VAT status; a row of its card index. </summary>
    public class VatPayerChecksCardIndexDTO
    {
        public int Id { get; set; }
        public int? ContractorId { get; set; }
        public string Nip { get; set; }
        public string Name { get; set; }
        public string StatusVat { get; set; }
        public string Regon { get; set; }
        public DateTime CheckDate { get; set; }
        public DateTime CheckTime { get; set; }
        public string RequestId { get; set; }
    }
}
