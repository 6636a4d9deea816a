using System;
using Sage.PL.Common.Business.Interfaces.Tags.Repositories;
using Sage.PL.Subjects.Interfaces.Contractors.DTO;

namespace Sage.PL.Forte.Subjects.DAL.Repositories
{
    /// <summary>
    /// A contractor's tag: an element of the contractor marker dictionary, kept as the contractor's MarkerId.
    /// </summary>
    public class ContractorsTagsRepository : ICardIndexTagRepository<Contractor>
    {
        public int? GetTag(int itemId)
        {
            return SqlQuery.Scalar("SELECT MarkerId FROM SSCommon.STContractors WHERE id = @id", "@id", itemId) as int?;
        }

        public void SetTag(int itemId, int? tagElementId)
        {
            SqlQuery.Execute("UPDATE SSCommon.STContractors SET MarkerId = @markerId WHERE id = @id", "@markerId", tagElementId, "@id", itemId);
        }
    }
}
