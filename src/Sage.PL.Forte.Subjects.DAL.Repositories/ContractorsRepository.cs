/*
 * Reads a contractor's NIP with one scalar query; an unknown id or a NULL Nip gives null, since
 * ExecuteScalar yields null for no row, SqlQuery.Scalar maps DBNull to null and the result is cast
 * with as.
 */
using Sage.PL.Subjects.Interfaces.Contractors.Repositories;

namespace Sage.PL.Forte.Subjects.DAL.Repositories
{
    /// <summary> Contractors' data read from SSCommon.STContractors. </summary>
    public class ContractorsRepository : IContractorsRepository
    {
        public string GetNip(int contractorId)
        {
            return SqlQuery.Scalar("SELECT Nip FROM SSCommon.STContractors WHERE id = @id", "@id", contractorId) as string;
        }
    }
}
