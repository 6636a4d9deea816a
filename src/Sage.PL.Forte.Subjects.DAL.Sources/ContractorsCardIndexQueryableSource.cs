/*
 * Reads every contractor from SSCommon.STContractors in one query ordered by Shortcut, joins
 * SSCommon.STElements on ElementId = MarkerId, and maps each record to a ContractorsCardIndexDTO
 * through SqlQuery.Read.
 */
using System;
using System.Collections.Generic;
using Sage.PL.Common.Interfaces.CardIndex;
using Sage.PL.Subjects.Interfaces.Contractors.DTO;

namespace Sage.PL.Forte.Subjects.DAL.Sources
{
    /// <summary> Rows of the contractors card index, with the name of each contractor's marker. </summary>
    public class ContractorsCardIndexQueryableSource : ICardIndexQueryableSource<ContractorsCardIndexDTO>
    {
        public IEnumerable<ContractorsCardIndexDTO> GetData()
        {
            // LEFT JOIN keeps a contractor with no MarkerId, or whose element row is missing; its
            // Marker comes back null.
            return SqlQuery.Read("SELECT c.id AS Id, c.Shortcut, c.Name, c.Nip, c.Place, c.IsActive, e.Name AS Marker FROM SSCommon.STContractors c " +
                "LEFT JOIN SSCommon.STElements e ON e.ElementId = c.MarkerId ORDER BY c.Shortcut", r => new ContractorsCardIndexDTO
            {
                Id = r.Get<int>("Id"),
                Shortcut = r.Get<string>("Shortcut"),
                Name = r.Get<string>("Name"),
                Nip = r.Get<string>("Nip"),
                Place = r.Get<string>("Place"),
                IsActive = r.Get<bool>("IsActive"),
                Marker = r.Get<string>("Marker")
            });
        }
    }
}
