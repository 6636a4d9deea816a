using System;
using Sage.PL.Subjects.Interfaces.TaxPayer.DTO;

namespace Sage.PL.Subjects.Interfaces.TaxPayer.Services
{
    /// <summary> Client of the public tax payer registry (VAT status and the bank accounts white list). </summary>
    public interface ITaxPayerRegistryService
    {
        TaxPayerDataDTO SearchByNip(string nip, DateTime date);

        bool CheckNipAccount(string nip, string accountNo, DateTime date);

        bool CheckNipAccountInFlatFile(string nip, string accountNo, DateTime date);
    }
}
