// Stand-in for the ERP host's types (the host is not on these machines).
namespace Sage.PL.Common.Business.Interfaces.Contractors.Repositiories;

public interface IContractorsNotesRepository
{
    string GetElementNote(int elementId);
    void SaveElementNote(int elementId, string note);
}
