// Stand-in for the ERP host (the host is not on these machines): the host's part, which loads both modules and sets them going.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Host.Services;
using Lorvomex.Common.PrismLayer;
using Sage.PL.App.Interfaces;
using Sage.PL.App.Interfaces.DTO;
using Sage.PL.Common.Controls;
using Sage.PL.Common.Business.Interfaces.Contractors.Repositiories;
using Sage.PL.Common.Business.Interfaces.Tags.Repositories;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Interfaces.CardIndex;
using Sage.PL.Common.Interfaces.UserSettings;
using Sage.PL.Common.Metadata.API.Services;
using Sage.PL.Database.Interfaces;
using Sage.PL.Forte.Dictionaries.Interfaces.Repositories;
using Sage.PL.Forte.Subjects.Module;
using Sage.PL.Navigation.Interfaces;
using Sage.PL.Subjects.Interfaces.Contractors.DTO;
using Sage.PL.Users.Interfaces.Repositories;
using Sage.PL.Users.Interfaces.Services;
using Unity;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// WPF needs its UI thread to be a single-threaded apartment; Main is that thread and later
        /// runs the Application on it.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // One container serves the host and both modules; the registrations below come before
            // the modules are resolved because their constructors take these interfaces.
            var container = new UnityContainer();
            var shell = new ShellWindow();
            var database = new DatabaseManager();
            var login = new LoginService();
            var permissions = new PermissionsManager();
            var features = new CardIndexFeatures();
            var modules = new ModulesContainer();
            // RegisterInstance hands out the given object, so the shell answers for three
            // interfaces and the permissions manager and card index features for two each;
            // RegisterSingleton builds one instance of the class on first resolve and reuses it.
            container.RegisterInstance<IShellNavigator>(shell).RegisterInstance<IAppNavigator>(shell).RegisterInstance<System.Windows.Interop.IWin32Window>(shell)
                .RegisterInstance<IOperationProgressService>(new OperationProgressService(shell))
                .RegisterInstance<IDatabaseManager>(database).RegisterInstance<ILoginService>(login)
                .RegisterInstance<IPermissionsManager>(permissions).RegisterInstance<IPermissionsRepository>(permissions)
                .RegisterInstance<ICardIndexViewSelector>(features).RegisterInstance<ICardIndexFeaturesSwitch>(features)
                .RegisterInstance<IModulesContainer>(modules)
                .RegisterSingleton<IApplicationInfo, ApplicationInfo>()
                .RegisterSingleton<ICardIndexFormsNavigator, CardIndexFormsNavigator>()
                .RegisterSingleton<ICardIndexMenuOperationsRegister, CardIndexMenuOperationsRegister>()
                .RegisterSingleton<ICardIndexLastViewedItemsRepository, CardIndexLastViewedItemsRepository>()
                .RegisterSingleton<IUserSettingsService, UserSettingsService>()
                .RegisterSingleton<IShowMessage, ShowMessage>()
                .RegisterSingleton<IValidationInfoUIService, ValidationInfoUIService>()
                .RegisterSingleton<ICachedTagsRepository, CachedTagsRepository>()
                .RegisterSingleton<ICmnDictionaryRepository, CmnDictionaryRepository>()
                .RegisterSingleton<ITradeDictionaryElementsService, TradeDictionaryElementsService>()
                .RegisterSingleton<IContractorsNotesRepository, ContractorsNotesRepository>()
                .RegisterSingleton<IMetadataDTOFactory, MetadataDTOFactory>()
                .RegisterSingleton<IWebViewOwinControlService, WebViewOwinControlService>();

            // Resolving through the container lets Unity fill the module constructors, e.g. the
            // navigators and permissions manager of ForteContactPersonsModule.
            var subjects = container.Resolve<SubjectsSQLModule>();
            var contactPersons = container.Resolve<ForteContactPersonsModule>();
            // Both modules register their types before either is initialized, so each can rely on
            // what the other registered.
            subjects.RegisterTypes(null);
            contactPersons.RegisterTypes(null);
            subjects.OnInitialized(null);
            contactPersons.OnInitialized(null);
            // Runs after both initializations, for those modules in the modules container that
            // implement IPostInitializableModule.
            foreach (var module in modules.Modules.OfType<IPostInitializableModule>())
                module.PostInitialize();

            // The card indexes of saved registry checks, fed by the sources the module registered.
            void AddCardIndex<T>(string title)
            {
                var item = new MenuItem { Header = title };
                // The card index source is resolved on click, not when the menu is built, and its
                // GetData method is handed to the control as the row provider; the view type is
                // T's full name.
                item.Click += (s, e) => shell.ShowViewAsync(() => new CardIndexControl(container, title, typeof(T), container.Resolve<ICardIndexQueryableSource<T>>().GetData),
                    new OpenViewParams { ViewType = typeof(T).FullName, Title = title });
                // Each card index gets its own item under MenuFile.
                shell.AddMenuItem("MenuFile", item);
            }
            AddCardIndex<WhiteListChecksCardIndexDTO>("Sprawdzenia rachunków na białej liście");
            AddCardIndex<VatPayerChecksCardIndexDTO>("Sprawdzenia statusu VAT");

            // The database is opened and the user logged on after the modules are set up and the
            // menus added, and before the window runs.
            database.Open();
            login.LogOn();
            // Run blocks until the shell window closes.
            new Application().Run(shell);
        }
    }
}
