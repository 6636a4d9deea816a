using System.Windows.Controls;

namespace Sage.PL.Subjects.ViewLayer.Contractors.Views
{
    public class ContractorsCardIndexView : UserControl
    {
    }
}
