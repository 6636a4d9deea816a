// Stand-in for the ERP host (the host is not on these machines): the card indexes' forms navigator, menu operations, switches, last viewed items and user settings.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sage.PL.Common.Interfaces.CardIndex;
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

        // The highest priority first (equal ones in the order registered), until a handler claims the form.
        public CardIndexViewOpenResult OpenForm(OpenEditFormArgs args)
        {
            foreach (var (_, handler) in handlers.OrderByDescending(h => h.Priority).ToList())
            {
                var result = handler(args);
                if (result != null && result.Handled)
                    return result;
            }
            return new CardIndexViewOpenResult(false);
        }
    }

    public class CardIndexMenuOperationsRegister : ICardIndexMenuOperationsRegister
    {
        public event EventHandler<MenuOperationsNeededEventArgs> MenuOperationsNeeded;

        public IList<CardIndexMenuOperation> GetMenuOperations(string cardIndexName)
        {
            var e = new MenuOperationsNeededEventArgs(cardIndexName);
            MenuOperationsNeeded?.Invoke(this, e);
            return e.MenuOperations;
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
