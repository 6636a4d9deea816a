/*
 * Reads all saved VAT status checks from SSCommon.STVatPayerStatusChecks in one query and maps
 * each record to a VatPayerChecksCardIndexDTO through SqlQuery.Read, the whole result being loaded
 * into a list per call.
 */
using System;
using System.Collections.Generic;
using Sage.PL.Common.Interfaces.CardIndex;
using Sage.PL.Subjects.Interfaces.Contractors.DTO;

namespace Sage.PL.Forte.Subjects.DAL.Sources
{
    /// <summary> Rows of the card index of saved VAT status checks, newest first. </summary>
    public class VatPayerChecksCardIndexQueryableSource : ICardIndexQueryableSource<VatPayerChecksCardIndexDTO>
    {
        public IEnumerable<VatPayerChecksCardIndexDTO> GetData()
        {
            // Ties on CheckTime fall back to id descending, so the order is stable between reads;
            // ContractorId is read as int? so checks saved without a contractor keep null.
            return SqlQuery.Read("SELECT id AS Id, ContractorId, Nip, Name, StatusVat, Regon, CheckDate, CheckTime, RequestId FROM SSCommon.STVatPayerStatusChecks ORDER BY CheckTime DESC, id DESC", r => new VatPayerChecksCardIndexDTO
            {
                Id = r.Get<int>("Id"),
                ContractorId = r.Get<int?>("ContractorId"),
                Nip = r.Get<string>("Nip"),
                Name = r.Get<string>("Name"),
                StatusVat = r.Get<string>("StatusVat"),
                Regon = r.Get<string>("Regon"),
                CheckDate = r.Get<DateTime>("CheckDate"),
                CheckTime = r.Get<DateTime>("CheckTime"),
                RequestId = r.Get<string>("RequestId")
            });
        }
    }
}
