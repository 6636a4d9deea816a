/*
 * Declares the contacts card index's routed commands as static readonly fields, each with a Polish
 * display text, its field name through nameof and this class as owner. The commands carry no
 * logic; what they do comes from the command bindings wherever they are used.
 */
using System.Windows.Input;

namespace Sage.PL.Subjects.ApplicationLayer.ContactPersons.Commands
{
    /// <summary> Routed commands of the contacts card index. </summary>
    public static class ContactPersonUICommands
    {
        /// <summary>
        /// Text is the first constructor argument, name the second; nameof keeps the name in step
        /// if the field is renamed.
        /// </summary>
        public static readonly RoutedUICommand ViewContact = new RoutedUICommand("Przeglądaj", nameof(ViewContact), typeof(ContactPersonUICommands));
        public static readonly RoutedUICommand NewContact = new RoutedUICommand("Nowy kontakt", nameof(NewContact), typeof(ContactPersonUICommands));
        public static readonly RoutedUICommand EditContact = new RoutedUICommand("Edytuj", nameof(EditContact), typeof(ContactPersonUICommands));
        public static readonly RoutedUICommand RemoveContacts = new RoutedUICommand("Usuń", nameof(RemoveContacts), typeof(ContactPersonUICommands));
        /// <summary>
        /// Declared like the others, as a RoutedUICommand whose text is a single dash; nothing here
        /// treats it differently.
        /// </summary>
        public static readonly RoutedUICommand Separator = new RoutedUICommand("-", nameof(Separator), typeof(ContactPersonUICommands));
        public static readonly RoutedUICommand ChangeOwnerForContacts = new RoutedUICommand("Zmień opiekuna", nameof(ChangeOwnerForContacts), typeof(ContactPersonUICommands));
        public static readonly RoutedUICommand AddActivityContact = new RoutedUICommand("Zaplanuj czynność", nameof(AddActivityContact), typeof(ContactPersonUICommands));
        public static readonly RoutedUICommand ExportContacts = new RoutedUICommand("Eksportuj", nameof(ExportContacts), typeof(ContactPersonUICommands));
        public static readonly RoutedUICommand ImportContacts = new RoutedUICommand("Importuj", nameof(ImportContacts), typeof(ContactPersonUICommands));
        public static readonly RoutedUICommand MakeContactAnonymous = new RoutedUICommand("Anonimizacja", nameof(MakeContactAnonymous), typeof(ContactPersonUICommands));
    }
}
