/*
 * Plain data type for one bank account of a contractor; it holds values and has no logic.
 */
using System;

namespace Sage.PL.Subjects.Interfaces.Contractors.DTO
{
    /// <summary> A contractor's bank account with its white-list state. </summary>
    public class BankAccount
    {
        public int Id { get; set; }
        public Guid Guid { get; set; }
        public int ContractorId { get; set; }
        public string AccountNo { get; set; }
        public bool IsElectronic { get; set; }
        public bool IsActive { get; set; }
        public bool IsVatAccount { get; set; }
        public bool WhiteList { get; set; }
        /// <summary>
        /// Nullable, so an account can carry no white-list check date.
        /// </summary>
        public DateTime? WhiteListDate { get; set; }
    }
}
