
/*
 * Plain row type of the contractors card index; the contractors card-index view hands this type to
 * the host's card-index control.
 */
namespace Sage.PL.Subjects.Interfaces.Contractors.DTO
{
    /// <summary> Row of the contractors card index. </summary>
    public class ContractorsCardIndexDTO
    {
        public int Id { get; set; }
        public string Shortcut { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Kept as a string, so leading zeros stay as stored.
        /// </summary>
        public string Nip { get; set; }
        public string Place { get; set; }
        public bool IsActive { get; set; }
        public string Marker { get; set; }
    }
}
