/*
 * Holds the contractors card index's routed commands, built the same way: Polish text, the field's
 * name through nameof, this class as owner type. Being static readonly, each command is one shared
 * instance, so bindings and menu items anywhere in the application refer to the same object.
 */
using System.Windows.Input;

namespace Sage.PL.Subjects.ApplicationLayer.Contractors.Commands
{
    /// <summary> Routed commands of the contractors card index. </summary>
    public static class ContractorsUICommands
    {
        public static readonly RoutedUICommand ViewContractor = new RoutedUICommand("Przeglądaj", nameof(ViewContractor), typeof(ContractorsUICommands));
        public static readonly RoutedUICommand EditContractor = new RoutedUICommand("Edytuj", nameof(EditContractor), typeof(ContractorsUICommands));
        public static readonly RoutedUICommand NewContractor = new RoutedUICommand("Nowy kontrahent", nameof(NewContractor), typeof(ContractorsUICommands));
        /// <summary>
        /// Same dash text as the contacts Separator but a separate instance with a different owner
        /// type.
        /// </summary>
        public static readonly RoutedUICommand Separator = new RoutedUICommand("-", nameof(Separator), typeof(ContractorsUICommands));
        public static readonly RoutedUICommand SelectAllContractors = new RoutedUICommand("Zaznacz wszystkie", nameof(SelectAllContractors), typeof(ContractorsUICommands));
        public static readonly RoutedUICommand ReverseSelection = new RoutedUICommand("Odwróć selekcję", nameof(ReverseSelection), typeof(ContractorsUICommands));
        public static readonly RoutedUICommand CopyContractorToClipboard = new RoutedUICommand("Kopiuj do schowka", nameof(CopyContractorToClipboard), typeof(ContractorsUICommands));
        public static readonly RoutedUICommand ImportContractors = new RoutedUICommand("Import", nameof(ImportContractors), typeof(ContractorsUICommands));
        public static readonly RoutedUICommand PrintProduct = new RoutedUICommand("Wydruk kartoteki", nameof(PrintProduct), typeof(ContractorsUICommands));
        /// <summary>
        /// The only name here ending in Command; the name string follows the field, so it is
        /// ShowPreviewCommand.
        /// </summary>
        public static readonly RoutedUICommand ShowPreviewCommand = new RoutedUICommand("Podgląd", nameof(ShowPreviewCommand), typeof(ContractorsUICommands));
    }
}
