using System;
using System.Collections.Generic;

namespace Sage.PL.Subjects.Interfaces.TaxPayer.DTO
{
    /// <summary>
    /// A tax payer's data from the registry on a day; the subject's fields are null when the registry does not know the NIP.
    /// </summary>
    public class TaxPayerDataDTO
    {
        public string Nip { get; set; }
        public DateTime ValidAt { get; set; }
        public string Name { get; set; }
        public string StatusVat { get; set; }
        public string Regon { get; set; }
        public List<string> AccountNumbers { get; set; } = new List<string>();
        public string RequestId { get; set; }
    }
}
