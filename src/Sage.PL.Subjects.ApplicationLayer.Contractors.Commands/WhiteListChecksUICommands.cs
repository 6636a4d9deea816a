using System.Windows.Input;

namespace Sage.PL.Subjects.ApplicationLayer.Contractors.Commands
{
    /// <summary> Routed commands of the bank accounts white-list checks card index. </summary>
    public static class WhiteListChecksUICommands
    {
        public static readonly RoutedUICommand Print = new RoutedUICommand("Wydruki", nameof(Print), typeof(WhiteListChecksUICommands));
        public static readonly RoutedUICommand ExportToExcel = new RoutedUICommand("Eksport do Excela", nameof(ExportToExcel), typeof(WhiteListChecksUICommands));
    }
}
