using System.Windows.Input;

namespace Sage.PL.Subjects.ApplicationLayer.Contractors.Commands
{
    /// <summary> Routed commands of the VAT payer status checks card index. </summary>
    public static class VatPayerChecksUICommands
    {
        public static readonly RoutedUICommand Print = new RoutedUICommand("Wydruki", nameof(Print), typeof(VatPayerChecksUICommands));
        public static readonly RoutedUICommand ExportToExcel = new RoutedUICommand("Eksport do Excela", nameof(ExportToExcel), typeof(VatPayerChecksUICommands));
    }
}
