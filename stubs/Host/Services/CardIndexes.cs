// Stand-in for the ERP host (the host is not on these machines): the card indexes' forms navigator, menu operations, switches, last viewed items and user settings.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Sage.PL.Common.Controls;
using Sage.PL.Common.Interfaces.CardIndex;
using Sage.PL.App.Interfaces;
using Sage.PL.Common.Interfaces.UserSettings;
using Sage.PL.Navigation.Interfaces;

namespace Host.Services
{
    public class CardIndexFormsNavigator : ICardIndexFormsNavigator
    {
        private readonly List<(int Priority, Func<OpenEditFormArgs, CardIndexViewOpenResult> Handler)> handlers = new();

        public void RegisterHandler<TArgs, TResult>(Func<TArgs, TResult> handler, int priority) =>
            RegisterHandler(handler as Func<OpenEditFormArgs, CardIndexViewOpenResult> ?? throw new ArgumentException("Obsługiwane są tylko funkcje OpenEditFormArgs -> CardIndexViewOpenResult."), priority);

        public void RegisterHandler(Func<OpenEditFormArgs, CardIndexViewOpenResult> handler, int priority) => handlers.Add((priority, handler));

        // The highest priority first (equal ones in the order registered), until a handler claims the form; a form no
        // handler claims is one of the host's own.
        public CardIndexViewOpenResult OpenForm(OpenEditFormArgs args)
        {
            foreach (var (_, handler) in handlers.OrderByDescending(h => h.Priority).ToList())
            {
                var result = handler(args);
                if (result != null && result.Handled)
                    return result;
            }
            Show(args.FormName, new[] { $"Formularz: {args.FormName}", $"Stan: {args.FormState}", $"Identyfikator: {args.ItemId}" }
                .Concat(args.NamedParams.Select(p => $"{p.Key}: {p.Value}")));
            return new CardIndexViewOpenResult(true);
        }

        // The host's own form, in its plainest form: a modal window listing what the form was opened with.
        internal static void Show(string title, IEnumerable<string> lines) =>
            HostDialog.Show(new TextBlock { Text = string.Join(Environment.NewLine, lines), Margin = new Thickness(8) }, title, 400, Application.Current?.MainWindow);
    }

    // The web view of a form: the data name and item id, shown as the host's own forms are.
    public class WebViewOwinControlService : IWebViewOwinControlService
    {
        public void ShowWebViewForm(string dataName, int itemId) =>
            CardIndexFormsNavigator.Show(dataName, new[] { $"Widok WWW: {dataName}", $"Identyfikator: {itemId}" });
    }

    public class CardIndexMenuOperationsRegister : ICardIndexMenuOperationsRegister
    {
        public event EventHandler<MenuOperationsNeededEventArgs> MenuOperationsNeeded;

        // The modules' operations, then the host's own print operation ("Toolbar~/!Print").
        public IList<CardIndexMenuOperation> GetMenuOperations(string cardIndexName)
        {
            var e = new MenuOperationsNeededEventArgs(cardIndexName);
            MenuOperationsNeeded?.Invoke(this, e);
            e.MenuOperations.Add(new CardIndexMenuOperation("Toolbar~/!Print", null, new PrintCommand(cardIndexName), 0, "Toolbar/Print", 0D));
            return e.MenuOperations;
        }

        // Prints the rows of the card index shown under the name whose ids are in its parameter's sources.
        private class PrintCommand : ICommand
        {
            private readonly string cardIndexName;

            public PrintCommand(string cardIndexName)
            {
                this.cardIndexName = cardIndexName;
            }

            public event EventHandler CanExecuteChanged { add { } remove { } }

            public bool CanExecute(object parameter) => true;

            public void Execute(object parameter) =>
                CardIndexControl.Shown(cardIndexName)?.PrintRows((parameter as CardIndexOperationCommandParam)?.Sources?.OfType<int>().ToList() ?? new List<int>(), cardIndexName);
        }
    }

    // Settings NewFormsCardIndexAvailable (true when not set) and DisabledCardIndexes (names separated by ';').
    public class CardIndexFeatures : ICardIndexViewSelector, ICardIndexFeaturesSwitch
    {
        public bool NewFormsCardIndexAvailable => !bool.TryParse(Settings.Get("NewFormsCardIndexAvailable"), out var available) || available;

        public CardIndexViewVisibility GetViewVisibility(string cardIndexName) =>
            Settings.List("DisabledCardIndexes").Contains(cardIndexName) ? CardIndexViewVisibility.Disabled : CardIndexViewVisibility.Enabled;
    }

    // Newest first, per card index, in memory.
    public class CardIndexLastViewedItemsRepository : ICardIndexLastViewedItemsRepository
    {
        private readonly Dictionary<string, List<int>> items = new();

        public IList<int> Get(string cardIndexName)
        {
            lock (items)
                return items.TryGetValue(cardIndexName, out var list) ? list.ToList() : new List<int>();
        }

        public Task SaveLastViewedItemsAsync(string cardIndexName, int itemId)
        {
            lock (items)
            {
                if (!items.TryGetValue(cardIndexName, out var list))
                    items[cardIndexName] = list = new List<int>();
                list.Remove(itemId);
                list.Insert(0, itemId);
            }
            return Task.CompletedTask;
        }
    }

    public class UserSettingsService : IUserSettingsService
    {
        private Category settings = new();

        public Category GetApplicationUserSettings() => settings;

        public void Save(Category settings) => this.settings = settings;
    }
}
