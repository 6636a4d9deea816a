// Stand-in for the ERP host (the host is not on these machines): messages, questions and summaries as message boxes, progress in the shell's status bar.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Enums;

namespace Host.Services
{
    public class ShowMessage : IShowMessage
    {
        public void ShowWarning(string message) => MessageBox.Show(message, "Ostrzeżenie", MessageBoxButton.OK, MessageBoxImage.Warning);

        public MessageResult ShowError(string message, string caption = null)
        {
            MessageBox.Show(message, caption ?? "Błąd", MessageBoxButton.OK, MessageBoxImage.Error);
            return MessageResult.OK;
        }

        public MessageResult ShowQuestion(string message) =>
            MessageBox.Show(message, "Pytanie", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes ? MessageResult.Yes : MessageResult.No;
    }

    // The most severe messages first.
    public class ValidationInfoUIService : IValidationInfoUIService
    {
        public void Show(IEnumerable<DataFieldMessage> messages, object arg2, object arg3, MessagesSortOrder sortOrder = MessagesSortOrder.BySeverity)
        {
            var sorted = messages.OrderByDescending(m => m.Severity).ToList();
            var worst = sorted.Select(m => m.Severity).DefaultIfEmpty(MessageSeverity.Information).First();
            MessageBox.Show(string.Join("\n", sorted.Select(m => m.Message)), "Podsumowanie", MessageBoxButton.OK,
                worst == MessageSeverity.Error ? MessageBoxImage.Error : worst == MessageSeverity.Warning ? MessageBoxImage.Warning : MessageBoxImage.Information);
        }
    }

    public class OperationProgressService : IOperationProgressService
    {
        private readonly ShellWindow shell;

        public OperationProgressService(ShellWindow shell)
        {
            this.shell = shell;
        }

        public bool IsOperationInProgress
        {
            get => shell.Progress.Visibility == Visibility.Visible;
            set => shell.Progress.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        public string Text { get => shell.StatusText.Text; set => shell.StatusText.Text = value; }

        public int Minimum
        {
            get => (int)shell.Progress.Minimum;
            set => shell.Progress.Minimum = shell.Progress.Value = value;
        }

        public int Maximum { get => (int)shell.Progress.Maximum; set => shell.Progress.Maximum = value; }

        public void SetProgress() => shell.Progress.Value++;

        public void CloseOnIdle(string message)
        {
            IsOperationInProgress = false;
            Text = message;
        }
    }
}
