using System.Windows.Controls;
using Sage.PL.Common.Controls;
using Sage.PL.Common.Interfaces.CardIndex;
using Sage.PL.Subjects.Interfaces.ContactPersons.DTO;
using Unity;

namespace Sage.PL.Subjects.ViewLayer.ContactPersons.Views
{
    /// <summary>
    /// The contacts card index: the host's card-index control for its rows, fed by the source the module registered.
    /// </summary>
    public class ContactPersonsCardIndexView : UserControl
    {
        public ContactPersonsCardIndexView(IUnityContainer container, ICardIndexQueryableSource<ContactPersonCardIndexDTO> source)
        {
            Content = new CardIndexControl(container, "Kontakty", typeof(ContactPersonCardIndexDTO), source.GetData);
        }
    }
}
