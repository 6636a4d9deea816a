using System.Windows.Controls;
using Sage.PL.Common.Controls;
using Sage.PL.Common.Interfaces.CardIndex;
using Sage.PL.Subjects.Interfaces.Contractors.DTO;
using Unity;

namespace Sage.PL.Subjects.ViewLayer.Contractors.Views
{
    /// <summary>
    /// The contractors card index: the host's card-index control for its rows, fed by the source the module registered;
    /// its items are the tagged <see cref="Contractor"/>s.
    /// </summary>
    public class ContractorsCardIndexView : UserControl
    {
        public ContractorsCardIndexView(IUnityContainer container, ICardIndexQueryableSource<ContractorsCardIndexDTO> source)
        {
            Content = new CardIndexControl(container, "Kontrahenci", typeof(ContractorsCardIndexDTO), source.GetData, typeof(Contractor));
        }
    }
}
