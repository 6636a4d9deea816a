using System.Windows.Controls;

namespace Sage.PL.Subjects.ViewLayer.ContactPersons.Views
{
    public class ContactPersonsCardIndexView : UserControl
    {
    }
}
