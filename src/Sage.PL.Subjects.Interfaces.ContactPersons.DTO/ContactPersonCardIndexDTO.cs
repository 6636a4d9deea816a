
/*
 * Plain row type of the contacts card index, with one settable property per column and no logic.
 */
namespace Sage.PL.Subjects.Interfaces.ContactPersons.DTO
{
    /// <summary> Row of the contacts card index. </summary>
    public class ContactPersonCardIndexDTO
    {
        public int Id { get; set; }
        /// <summary>
        /// ContractorId and ContractorName tie each contact row to its contractor.
        /// </summary>
        public int ContractorId { get; set; }
        public string ContractorName { get; set; }
        public string FirstName { get; set; }
        public string SurName { get; set; }
        public string Telephone { get; set; }
        public string Email { get; set; }
    }
}
