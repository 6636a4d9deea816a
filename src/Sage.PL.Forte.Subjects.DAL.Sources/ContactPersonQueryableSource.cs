using System.Collections;
using Sage.PL.Common.SQL.DAL;

namespace Sage.PL.Forte.Subjects.DAL.Sources
{
    /// <summary> Server-mode source of contact persons: the contacts card index's rows, read when the host asks. </summary>
    public class ContactPersonQueryableSource : IServerModeQueryableSource
    {
        private readonly ContactPersonsCardIndexQueryableSource contactPersons;

        public ContactPersonQueryableSource(ContactPersonsCardIndexQueryableSource contactPersons)
        {
            this.contactPersons = contactPersons;
        }

        public IEnumerable GetData()
        {
            return contactPersons.GetData();
        }
    }
}
