/*
 * Builds the contacts card index rows in one query over SSCommon.STContactPersons joined to
 * SSCommon.STContractors, sorted by surname then first name, and maps each record to a DTO through
 * SqlQuery.Read. All rows are read into a list at once on each GetData call.
 */
using System;
using System.Collections.Generic;
using Sage.PL.Common.Interfaces.CardIndex;
using Sage.PL.Subjects.Interfaces.ContactPersons.DTO;

namespace Sage.PL.Forte.Subjects.DAL.Sources
{
    /// <summary> Rows of the contacts card index, with the name of each contact's contractor. </summary>
    public class ContactPersonsCardIndexQueryableSource : ICardIndexQueryableSource<ContactPersonCardIndexDTO>
    {
        public IEnumerable<ContactPersonCardIndexDTO> GetData()
        {
            // LEFT JOIN keeps contacts whose contractor row is missing; their ContractorName comes
            // back NULL and Get turns it into null, while a NULL ContractorId would become 0 since
            // it is read as int.
            return SqlQuery.Read("SELECT p.id AS Id, p.ContractorId, c.Name AS ContractorName, p.FirstName, p.SurName, p.Telephone, p.Email FROM SSCommon.STContactPersons p " +
                "LEFT JOIN SSCommon.STContractors c ON c.id = p.ContractorId ORDER BY p.SurName, p.FirstName", r => new ContactPersonCardIndexDTO
            {
                Id = r.Get<int>("Id"),
                ContractorId = r.Get<int>("ContractorId"),
                ContractorName = r.Get<string>("ContractorName"),
                FirstName = r.Get<string>("FirstName"),
                SurName = r.Get<string>("SurName"),
                Telephone = r.Get<string>("Telephone"),
                Email = r.Get<string>("Email")
            });
        }
    }
}
