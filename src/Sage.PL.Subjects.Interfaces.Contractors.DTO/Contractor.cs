using System;

namespace Sage.PL.Subjects.Interfaces.Contractors.DTO
{
    /// <summary> The contractor as a tagged card-index item (the data name "Contractor"). </summary>
    public class Contractor
    {
        public int Id { get; set; }
        public string Shortcut { get; set; }
        public string Name { get; set; }
    }
}
