/*
 * Adds a contractor card index to a Prism and Unity desktop shell, along with Excel import and
 * export of contractors. The constructor registers an open-form handler. OnInitialized then fills
 * the container, menu operations, navigation entry and routed commands. PostInitialize wires tags
 * and hooks database open and close events, which create and drop a per-database permission cache.
 * Nearly every command handler calls VerifyAccess, which reads that cache before asking the
 * permissions manager. Import reads one sheet, lets the user map its columns to contractor fields
 * and saves one contractor per row; export writes the selected contractors under the same column
 * captions that import offers.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Caching;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using ExcelDataReader;
using Prism.Commands;
using Unity;
using Unity.Lifetime;
using Sage.PL.App.Interfaces;
using Sage.PL.App.Interfaces.DTO;
using Sage.PL.Common.Application;
using Sage.PL.Common.Application.ViewModels.SideBars;
using Sage.PL.Common.Business.Interfaces.Common;
using Sage.PL.Common.Business.Interfaces.Contractors.Repositiories;
using Sage.PL.Common.Business.Interfaces.Tags.Repositories;
using Sage.PL.Common.Business.ViewLayer.HtmlPreview;
using Sage.PL.Common.Controls;
using Sage.PL.Common.Controls.Commands;
using Sage.PL.Common.Controls.Helpers;
using Sage.PL.Common.Controls.Views;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Interfaces.CardIndex;
using Sage.PL.Common.Interfaces.UserSettings;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Enums;
using Sage.PL.Common.Metadata.API.Extensions;
using Sage.PL.Common.Metadata.API.Repositories;
using Sage.PL.Common.Metadata.API.Services;
using Sage.PL.Common.Module.Helpers;
using Sage.PL.Common.SQL.DAL;
using Sage.PL.Common.Tools;
using Sage.PL.Database.Interfaces;
using Sage.PL.Forte.Dictionaries.Interfaces.Dto;
using Sage.PL.Forte.Dictionaries.Interfaces.Repositories;
using Sage.PL.Forte.Subjects.DAL.Repositories;
using Sage.PL.Forte.Subjects.DAL.Sources;
using Sage.PL.Forte.Subjects.Module.Helpers;
using Sage.PL.Forte.Subjects.Module.Providers;
using Sage.PL.Forte.Subjects.Module.Services;
using Sage.PL.Navigation.Interfaces;
using Sage.PL.Subjects.ApplicationLayer.Banking.Services;
using Sage.PL.Subjects.ApplicationLayer.Contractors.Commands;
using Sage.PL.Subjects.ApplicationLayer.Contractors.Services;
using Sage.PL.Subjects.ApplicationLayer.TaxPayer.Services;
using Sage.PL.Subjects.Interfaces.Banking.Services;
using Sage.PL.Subjects.Interfaces.Consts;
using Sage.PL.Subjects.Interfaces.Contractors.DTO;
using Sage.PL.Subjects.Interfaces.Contractors.Permissions;
using Sage.PL.Subjects.Interfaces.Contractors.Repositories;
using Sage.PL.Subjects.Interfaces.Contractors.Services;
using Sage.PL.Subjects.Interfaces.TaxPayer.Services;
using Sage.PL.Subjects.ViewLayer.Contractors.Views;
using Sage.PL.Users.Interfaces.Repositories;
using Sage.PL.Users.Interfaces.Services;
using Lorvomex.Common.Defs;
using Lorvomex.Common.PrismLayer;
using Lorvomex.Common.Subjects.Interfaces;
using Lorvomex.Common.Subjects.UI;

namespace Sage.PL.Forte.Subjects.Module
{
    /// <summary>
    /// State falls into three groups: services fixed at construction, Lazy wrappers resolved from
    /// the container on first use, and three mutable fields. Those fields are permisionsCache,
    /// win32Window and printOperation, which event handlers and the view-created task replace while
    /// the application runs.
    /// </summary>
    public class SubjectsSQLModule : PrismBaseModule, IPostInitializableModule
    {
        /// <summary>
        /// The same container is handed to the base class and kept here. Every later registration
        /// and Resolve call in this module goes through it.
        /// </summary>
        private readonly IUnityContainer container;
        private readonly IShellNavigator shellNavigator;
        private readonly ICardIndexMenuOperationsRegister cardIndexMenuOperationsRegister;
        private readonly ICardIndexFormsNavigator cardIndexFormsNavigator;
        private readonly CardIndexSQLViewRefresher cardIndexSQLViewRefresher;
        private readonly IDatabaseManager databaseManager;
        /// <summary>
        /// Owner window for the bank account dialog. It is set in PostInitialize and again before
        /// each dialog whenever an IWin32Window is registered. When none ever is, it stays null and
        /// the dialog opens without an owner.
        /// </summary>
        private IWin32Window win32Window;

        /// <summary>
        /// Reads the EnableWebForms app setting on every access; nothing is cached. bool.TryParse
        /// ignores letter case, so "True" and "true" both enable it. A missing key or a text such
        /// as "1" leaves the false default.
        /// </summary>
        private bool WebFormsEnabled
        {
            get
            {
                bool enableWebForms = false;
                bool.TryParse(ConfigurationManager.AppSettings["EnableWebForms"], out enableWebForms);
                return enableWebForms;
            }
        }

        private readonly IApplicationInfo applicationInfo;
        /// <summary>
        /// Case-sensitive match of the application's module code against "HMF". It decides whether
        /// tags get HMF_FileOperations.ChangeMarker and whether the classic print operation is
        /// added to the contractors menu.
        /// </summary>
        private bool isHMFApplication => string.Equals(applicationInfo.ModuleCode, "HMF");

        /// <summary>
        /// Each service below is resolved on the first .Value, not in the constructor. The
        /// container therefore needs these registrations only by the time a handler first touches
        /// them, and every later access reuses that first instance.
        /// </summary>
        private readonly Lazy<ILoginService> loginService;
        private readonly Lazy<IAppNavigator> appNavigator;
        private readonly Lazy<IPermissionsManager> permissionsManager;
        private readonly Lazy<IShowMessage> showMessage;
        private readonly Lazy<ICardIndexViewSelector> viewSelector;
        private readonly Lazy<IPermissionsRepository> permissionsRepository;
        private readonly Lazy<ICardIndexFeaturesSwitch> cardIndexFeaturesSwitch;
        private readonly Lazy<ICardIndexLastViewedItemsRepository> lastViewedItemsRepository;

        /// <summary>
        /// Keys for the common dictionary repository. The marker key is also passed to RegisterTags
        /// in PostInitialize. Each import run reads all three once to look up markers, kinds and
        /// currencies by name.
        /// </summary>
        private readonly Guid ContractorKindsDictionaryGuid = new Guid("0CE26851-5729-4533-99B0-37E08B06D68B");
        private readonly Guid ContractorMarkerDictionaryGuid = new Guid("4efba075-f67f-427a-bb3a-f98ceaf63101");
        private readonly Guid CurrenciesDictGuid = new Guid("{586E7336-9D66-4BB4-83BF-18DADF592FD4}");

        //Use reflection to get values from the 'CardIndexNames'
        private readonly List<string> servicedViews = typeof(CardIndexesNames).GetFields(BindingFlags.Static | BindingFlags.Public)
            .Where(f => f.FieldType == typeof(string))
            .Select(f => f.GetValue(null))
            .Cast<string>()
            .ToList();
        private readonly Lazy<IContractorsNotesRepository> contractorsNotesRepository;

        /// <summary>
        /// Per-database cache of permission answers, keyed by the permission string and holding the
        /// bool from the permissions manager. It is null until the first DatabaseOpened and again
        /// after DatabaseClosed. A permission change for the current user swaps in a fresh, empty
        /// cache.
        /// </summary>
        private MemoryCache permisionsCache;
        /// <summary>
        /// One default policy shared by every Add. It sets no expiration, so an answer stays until
        /// the whole cache is replaced.
        /// </summary>
        private CacheItemPolicy cachePolicy = new CacheItemPolicy();
        /// <summary>
        /// Filled by OnViewCreated once a contractors view has been built, and read by
        /// NewPrintExecuted. Until then it is null and the classic print command does nothing.
        /// </summary>
        private CardIndexMenuOperation printOperation;

        /// <summary>
        /// Only stores dependencies, sets up the lazy resolutions and registers the module and its
        /// open-form handler. Container registrations, commands and event subscriptions wait for
        /// OnInitialized and PostInitialize.
        /// </summary>
        public SubjectsSQLModule(IUnityContainer container, IModulesContainer modulesContainer, IShellNavigator shellNavigator,
            ICardIndexMenuOperationsRegister cardIndexMenuOperationsRegister, ICardIndexFormsNavigator cardIndexFormsNavigator, CardIndexSQLViewRefresher cardIndexSQLViewRefresher,
            IDatabaseManager databaseManager, IApplicationInfo applicationInfo)
            : base(container)
        {
            this.container = container;
            this.shellNavigator = shellNavigator;
            this.cardIndexMenuOperationsRegister = cardIndexMenuOperationsRegister;
            this.cardIndexFormsNavigator = cardIndexFormsNavigator;
            this.cardIndexSQLViewRefresher = cardIndexSQLViewRefresher;
            this.databaseManager = databaseManager;
            this.applicationInfo = applicationInfo;

            loginService = new Lazy<ILoginService>(() => container.Resolve<ILoginService>());
            appNavigator = new Lazy<IAppNavigator>(() => container.Resolve<IAppNavigator>());
            permissionsManager = new Lazy<IPermissionsManager>(() => container.Resolve<IPermissionsManager>());
            showMessage = new Lazy<IShowMessage>(() => container.Resolve<IShowMessage>());
            viewSelector = new Lazy<ICardIndexViewSelector>(() => container.Resolve<ICardIndexViewSelector>());

            permissionsRepository = new Lazy<IPermissionsRepository>(() => container.Resolve<IPermissionsRepository>());

            cardIndexFeaturesSwitch = new Lazy<ICardIndexFeaturesSwitch>(() => container.Resolve<ICardIndexFeaturesSwitch>());

            lastViewedItemsRepository = new Lazy<ICardIndexLastViewedItemsRepository>(() => container.Resolve<ICardIndexLastViewedItemsRepository>());

            contractorsNotesRepository = new Lazy<IContractorsNotesRepository>(() => container.Resolve<IContractorsNotesRepository>());

            modulesContainer.Register(this);

            // The open-form handler is hooked here in the constructor, so it is in place before
            // OnInitialized runs. OpenContractorForm later sends its args through this same
            // navigator.
            this.cardIndexFormsNavigator.RegisterHandler<OpenEditFormArgs, CardIndexViewOpenResult>(CardIndexOpenFormExecuted, 90);
        }

        #region Initialize and support configuration methods.

        /// <summary>
        /// Runs the setup steps in a fixed order inside ModuleInitializeScope. Query sources and
        /// navigators come first, then menu operations, the navigation entry and the command
        /// plugins, and then their routed handlers. The nine contractor services at the end are
        /// registered last, each as a container-wide singleton.
        /// </summary>
        public override void OnInitialized(Prism.Ioc.IContainerProvider containerProvider)
        {
            using (new ModuleInitializeScope(this))
            {
                ConfigureContainer();

                RegisterMenuOperations();

                AddNavigationCommands();

                RegisterRoutedUICommands();
                RegisterRoutedUICommandsHandlers();

                // Points the SQL view refresher at the ContractorsCardIndex view. The GUID and the
                // trailing 0 are handed through as given.
                cardIndexSQLViewRefresher.Init("ContractorsCardIndex", new Guid("0D41BB24-3E3A-4E59-A5BC-E1824669653B"), 0);

                // ContainerControlledLifetimeManager gives a single instance per container. The
                // instance is created on first resolve and then shared by every consumer.
                CommonRegistration.RegisterTypeWithOurPolicy<IBankAccountsService, BankAccountsService>(container, new ContainerControlledLifetimeManager());
                CommonRegistration.RegisterTypeWithOurPolicy<IContractorsRepository, ContractorsRepository>(container, new ContainerControlledLifetimeManager());
                CommonRegistration.RegisterTypeWithOurPolicy<ITaxPayerRegistryService, TaxPayerRegistryService>(container, new ContainerControlledLifetimeManager());
                CommonRegistration.RegisterTypeWithOurPolicy<IContractorsSynchronizationService, ContractorsSynchronizationService>(container, new ContainerControlledLifetimeManager());
                CommonRegistration.RegisterTypeWithOurPolicy<IContractorsBankAccountWhiteListChecksRepository, ContractorsBankAccountWhiteListChecksRepository>(container, new ContainerControlledLifetimeManager());
                CommonRegistration.RegisterTypeWithOurPolicy<IContractorsVatPayerStatusChecksRepository, ContractorsVatPayerStatusChecksRepository>(container, new ContainerControlledLifetimeManager());
                CommonRegistration.RegisterTypeWithOurPolicy<ISynchronizationInTaxPayerRegistryServiceCMN, SynchronizationInTaxPayerRegistryServiceCMN>(container, new ContainerControlledLifetimeManager());
                CommonRegistration.RegisterTypeWithOurPolicy<IContractorChecksUIService, ContractorChecksUIService>(container, new ContainerControlledLifetimeManager());
                CommonRegistration.RegisterTypeWithOurPolicy<IContractorChecksUIServiceCMN, ContractorChecksUIServiceCMN>(container, new ContainerControlledLifetimeManager());
            }
        }

        /// <summary>
        /// Each optional piece is guarded by ThreadSafeIsRegistered, so a missing tags repository
        /// or a missing window just skips that part. Subscribing to the database events comes last.
        /// Until the first DatabaseOpened, permisionsCache stays null and VerifyAccess answers
        /// false.
        /// </summary>
        public void PostInitialize()
        {
            if (CommonRegistration.ThreadSafeIsRegistered<ICachedTagsRepository>(container))
            {
                container.Resolve<ICachedTagsRepository>().RegisterTags("Contractor", ContractorMarkerDictionaryGuid);

                // Only the HMF application passes the change marker; every other application
                // passes null.
                string changeMarker = isHMFApplication ? HMF_FileOperations.ChangeMarker : null;

                CommonRegistration.RegisterTypeWithOurPolicy<ICardIndexTagRepository<Contractor>, ContractorsTagsRepository>(container);
                // Registers the quick tag chooser for contractors under the grid column template
                // named here. The chooser is backed by the ContractorsTagsRepository registered on
                // the line above.
                container.RegisterQuickTagChooser<Contractor>("Contractors", "ContractorsCardIndexTagColumnTemplate", changeMarker);
            }

            if (CommonRegistration.ThreadSafeIsRegistered<IWin32Window>(container))
            {
                win32Window = container.Resolve<IWin32Window>();
            }

            // Open and close must alternate. Each open subscribes PermissionsChanged once more,
            // and each close removes one subscription.
            databaseManager.DatabaseOpened += DatabaseManager_DatabaseOpened;
            databaseManager.DatabaseClosed += DatabaseManager_DatabaseClosed;
        }

        /// <summary>
        /// Starts every database session with an empty cache, so no answer from a previous database
        /// is reused. Disposing first also covers an open that arrives without a preceding close.
        /// </summary>
        private void DatabaseManager_DatabaseOpened(object sender, DatabaseEventArgs e)
        {
            permisionsCache?.Dispose();
            permisionsCache = new MemoryCache($"{nameof(SubjectsSQLModule)}.PermisionsCache");
            permissionsRepository.Value.PermissionsChanged += PermissionsRepository_PermissionsChanged;
        }

        /// <summary>
        /// Drops all cached answers only when the changed-users dictionary contains the logged-on
        /// user's id; changes for other users leave the cache alone. Example: a change for users 5
        /// and 7 while user 7 is logged on replaces the cache, so the next VerifyAccess asks the
        /// permissions manager again. The handler runs only while subscribed, between an open and a
        /// close, when the cache is not null.
        /// </summary>
        private void PermissionsRepository_PermissionsChanged(object sender, PermissionsChangedEventArgs e)
        {
            if (e.UsersChangedPermissionsDictionary.ContainsKey(loginService.Value.CurrentUser.Id))
            {
                permisionsCache.Dispose();
                permisionsCache = new MemoryCache($"{nameof(SubjectsSQLModule)}.PermisionsCache");
            }
        }

        /// <summary>
        /// Setting the cache to null makes VerifyAccess fail inside its try block and return false
        /// until the next database opens.
        /// </summary>
        private void DatabaseManager_DatabaseClosed(object sender, DatabaseEventArgs e)
        {
            permisionsCache?.Dispose();
            permisionsCache = null;
            permissionsRepository.Value.PermissionsChanged -= PermissionsRepository_PermissionsChanged;
        }

        #endregion

        #region CardIndex Operations

        #region CardIndex OpenFormExecuted
        /// <summary>
        /// Decides whether this module serves an open-form request. The bool results convert to
        /// CardIndexViewOpenResult. The method returns true only after the web view or the
        /// contractors card index has been started, or when the bank account dialog succeeds.
        /// </summary>
        private CardIndexViewOpenResult CardIndexOpenFormExecuted(OpenEditFormArgs args)
        {
            // With web forms on, a request that carries a DataName is shown in the web view,
            // provided a web view service is registered. OpenContractorForm always adds DataName
            // "Contractor". If either condition fails, a warning appears and the method goes on
            // down the normal path instead of stopping.
            if (WebFormsEnabled)
            {
                //Try to use WebView
                if (args.NamedParams.TryGetValue("DataName", out object dataName) && CommonRegistration.ThreadSafeIsRegistered<IWebViewOwinControlService>(container))
                {
                    // The DataName text and the request's item id are what the web view is given.
                    container.Resolve<IWebViewOwinControlService>().ShowWebViewForm(dataName.ToString(), args.ItemId);
                    return true;
                }
                else
                {
                    // This warning fires for any request while web forms are on and the web view
                    // path is not taken, including requests for other forms.
                    showMessage.Value.ShowWarning("WebView nie może być otworzony.");
                }
            }

            //CreatedAndRegistered cardIndex view?
            if (!servicedViews.Contains(args.FormName))
                return false;

            //Bank accounts select dialog
            if (args.FormName == "SelectContractorBankAccount")
            {
                // Form names are first checked against servicedViews: the public static string
                // fields of CardIndexesNames, read by reflection when the module is built. A name
                // outside that list returns false before any other check. The bank account picker
                // is answered here, ahead of the visibility switch, so PreferredVisibility never
                // blocks it.
                return ShowSelectContractorBankAccountView(args.ItemId, args.FormState);
            }

            // OnlyEnabled lets the request through unless the view selector marks this form
            // Disabled. OnlyDisabled is always refused. Any other preference falls through
            // unchanged.
            switch (args.PreferredVisibility)
            {
                case PreferredViewVisibility.OnlyEnabled:
                    //We serve only enabled view and cardIndex, so return only when view is disabled.
                    if (viewSelector.Value.GetViewVisibility(args.FormName) == CardIndexViewVisibility.Disabled)
                        return false;
                    break;
                case PreferredViewVisibility.OnlyDisabled:
                    return false;
            }

            // Only "Kontrahenci" with the new forms card index switched on opens the grid view.
            // Example: FormName "Kontrahenci" with the switch off reaches the final return false.
            if (args.FormName == "Kontrahenci" && cardIndexFeaturesSwitch.Value.NewFormsCardIndexAvailable)
            {
                // The task is not awaited. True goes back as soon as the view has been requested,
                // before it has finished opening.
                ShowContractorCardIndexViewAsync();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Shows the Windows Forms account picker modally for the given contractor. The last
        /// constructor flag makes it editable for every form state except View. The owner window is
        /// re-resolved on each call, so a window registered after PostInitialize is still used.
        /// </summary>
        private CardIndexViewOpenResult ShowSelectContractorBankAccountView(int contractorId, FormState formState)
        {
            using var form = new AccountsLinkForm(new CIdentifier(contractorId, Guid.Empty), null, true, formState != FormState.View);

            if (CommonRegistration.ThreadSafeIsRegistered<IWin32Window>(container))
            {
                win32Window = container.Resolve<IWin32Window>();
            }

            System.Windows.Forms.DialogResult dialogResult;
            if (win32Window != null)
            {
                // Win32WindowForms wraps the shell's window handle so that the Forms dialog is
                // owned by the shell window.
                dialogResult = form.ShowDialog(new Win32WindowForms(win32Window.Handle));
            }
            else
            {
                dialogResult = form.ShowDialog();
            }

            // Only OK with a chosen account counts as success. The result then carries a
            // BankAccount under the key "BankAccount", copied field by field from the selected
            // account. OK without a selection, Cancel or any other dialog result returns false.
            if (dialogResult == System.Windows.Forms.DialogResult.OK)
            {
                var result = new CardIndexViewOpenResult(true);

                var account = form.SelectedAccount;
                if (account != null)
                {
                    var bankAccount = new BankAccount()
                    {
                        Id = account.Id.IntId,
                        Guid = account.Id.GuidId,
                        AccountNo = account.AccountNo,
                        IsElectronic = account.Electronic,
                        IsActive = account.Active,
                        IsVatAccount = account.VatAccount,
                        WhiteList = account.WhiteList,
                        WhiteListDate = account.WhiteListDate
                    };

                    result.Add("BankAccount", bankAccount);
                    return result;
                }
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Operations are supplied on demand: the register raises MenuOperationsNeeded, and the
        /// handler adds entries for the "Kontrahenci" card index only.
        /// </summary>
        private void RegisterMenuOperations()
        {
            cardIndexMenuOperationsRegister.MenuOperationsNeeded += CardIndexMenuOperationsRegister_MenuOperationsNeeded;
        }

        /// <summary>
        /// For "Kontrahenci", adds two export operations: the plain grid export with Alt+X and the
        /// special contractor export with no shortcut. In the HMF application it also adds the
        /// classic print, bound to ContractorsUICommands.PrintProduct with Ctrl+P. Other card index
        /// names get nothing.
        /// </summary>
        private void CardIndexMenuOperationsRegister_MenuOperationsNeeded(object sender, MenuOperationsNeededEventArgs e)
        {
            if (e.CardIndexName == "Kontrahenci")
            {
                e.MenuOperations.Add(new CardIndexMenuOperation("Eksport~/!Eksport do e_xcela",
                            new KeyGesture(Key.X, ModifierKeys.Alt),
                            new DelegateCommand<CardIndexOperationCommandParam>(ExportGridDataToExcelExecuted, CanExecuteExportGridDataToExcel),
                            1, "Eksport/Eksport do _excela", 1D));

                e.MenuOperations.Add(new CardIndexMenuOperation("Eksport~/!Eksport specjalny do excela", null,
                            new DelegateCommand<CardIndexOperationCommandParam>(ExportContractorsToExcelExecuted, CanExecuteExportContractorsToExcel),
                            1, "Eksport/Eksport specjalny do _excela", 1D));

                if (isHMFApplication)
                {
                    e.MenuOperations.Add(new CardIndexMenuOperation("Wydruki~/!Wydruk kartoteki (klasyczny)",
                        new KeyGesture(Key.P, ModifierKeys.Control), ContractorsUICommands.PrintProduct, 1, "Wydruki~/!_Wydruk kartoteki",
                        1D));
                }
            }
        }

        #region Eksport Kontrahentów

        /// <summary>
        /// Always enabled. The permission check happens only when the command runs, so a user
        /// without the right sees the item and gets a warning on click.
        /// </summary>
        private bool CanExecuteExportContractorsToExcel(object par)
        {
            return true;
        }

        /// <summary>
        /// Requires the ExportContractors right. The export then runs only when the command's
        /// parent is a CardIndexGridControl; any other parent silently does nothing.
        /// </summary>
        private void ExportContractorsToExcelExecuted(CardIndexOperationCommandParam par)
        {
            if (!VerifyAccess(ContractorOperations.ExportContractors))
            {
                showMessage.Value.ShowWarning($"Użytkownik {loginService.Value.CurrentUser.Login} nie ma prawa do przeprowadzania operacji importu lub eksportu danych.");
                return;
            }

            if (par.Parent is CardIndexGridControl)
            {
                var gridControl = par.Parent as CardIndexGridControl;
                ExportContractorToExcel(gridControl);
            }
        }

        #endregion

        #region Export Excel Operations
        private bool CanExecuteExportGridDataToExcel(object par)
        {
            return true;
        }

        /// <summary>
        /// Checks the same right as the special export, then hands off to the IExport taken from
        /// the parameter. If the parameter yields none, nothing happens.
        /// </summary>
        private void ExportGridDataToExcelExecuted(CardIndexOperationCommandParam par)
        {
            if (!VerifyAccess(ContractorOperations.ExportContractors))
            {
                showMessage.Value.ShowWarning($"Użytkownik {loginService.Value.CurrentUser.Login} nie ma prawa do przeprowadzania operacji importu lub eksportu danych.");
                return;
            }

            var exportHandler = par.GetInterface<IExport>();
            if (exportHandler != null && VerifyAccess(ContractorOperations.ExportContractors))
            {
                exportHandler.ExportGridDataToExcel();
            }
        }

        #endregion

        #endregion == CardIndex Operation ==


        /// <summary>
        /// Registers query sources for three DTO grids: white-list checks, VAT payer checks and
        /// contractors. The first two also get side-bar filters. The contractors grid gets a
        /// side-bar filter plugin and a navigator, which is registered twice: once by its generic
        /// interface and once under the name "Kontrahenci" for the non-generic interface.
        /// </summary>
        private void ConfigureContainer()
        {
            CommonRegistration.RegisterTypeWithOurPolicy<ICardIndexQueryableSource<WhiteListChecksCardIndexDTO>, WhiteListChecksCardIndexQueryableSource>(container);
            container.RegisterFiltersSideBar<WhiteListChecksCardIndexDTO>();

            CommonRegistration.RegisterTypeWithOurPolicy<ICardIndexQueryableSource<VatPayerChecksCardIndexDTO>, VatPayerChecksCardIndexQueryableSource>(container);
            container.RegisterFiltersSideBar<VatPayerChecksCardIndexDTO>();

            CommonRegistration.RegisterTypeWithOurPolicy<ICardIndexQueryableSource<ContractorsCardIndexDTO>, ContractorsCardIndexQueryableSource>(container);
            CommonRegistration.RegisterTypeWithOurPolicy<ICardIndexNavigator<ContractorsCardIndexView>, CardIndexNavigator<ContractorsCardIndexView>>(container, new ContainerControlledLifetimeManager());
            CommonRegistration.RegisterTypeWithOurPolicy<ICardIndexNavigator, CardIndexNavigator<ContractorsCardIndexView>>(container, "Kontrahenci", new ContainerControlledLifetimeManager());
            container.RegisterType<ICardIndexPlugin<ContractorsCardIndexDTO>, SideBarFiltersViewModel<ContractorsCardIndexDTO>>("SideBarFiltersViewModel");
            // This is a named registration, so a plain Resolve of the interface does not reach it.
            // It is found by the name "ContactPersonQueryableSource" or through ResolveAll.
            container.RegisterType<IServerModeQueryableSource, ContactPersonQueryableSource>("ContactPersonQueryableSource");
        }

        #region Verify Access
        /// <summary>
        /// Answers a permission string for the logged-on user, consulting permisionsCache before
        /// the permissions manager and storing each fresh answer. Three cases give false: no user
        /// logged on, a null cache (before a database opens or after it closes), or any exception
        /// during the lookup. Example: the first call for ExportContractors asks SafeVerifyAccess
        /// and caches true; later calls return that cached true until the cache is replaced.
        /// </summary>
        private bool VerifyAccess(string permission)
        {
            try
            {
                if (loginService.Value.IsUserLoggedOn())
                {
                    //se if can get it from cache
                    var permissionFromCache = permisionsCache.Get(permission) as bool?;
                    // Get returns null for a missing key, and the as bool? cast also yields null
                    // for anything else. Only a stored bool counts as a hit.
                    if (permissionFromCache != null)
                    {
                        return (bool)permissionFromCache;
                    }
                    else
                    {
                        var permisionResult = permissionsManager.Value.SafeVerifyAccess(permission);
                        // MemoryCache.Add keeps an existing entry rather than overwriting it. If
                        // two calls store the same key, the first stored answer stays.
                        permisionsCache.Add(permission, permisionResult, cachePolicy);
                        return permisionResult;
                    }
                }
            }
            catch { }
            return false;
        }
        #endregion

        #region CheckCanViewContractorsCardIndex - CheckCanPrintContractors
        /// <summary>
        /// Can-execute test for the navigation entry. It is true only when the user has
        /// ViewCardIndex, the new forms card index switch is on, and the view selector does not
        /// report "Kontrahenci" as Disabled. With the switch off, visibility stays Disabled and the
        /// answer is false whatever rights the user holds.
        /// </summary>
        private bool CheckCanViewContractorsCardIndex()
        {
            var visibility = CardIndexViewVisibility.Disabled;
            if (cardIndexFeaturesSwitch.Value.NewFormsCardIndexAvailable)
            {
                visibility = viewSelector.Value.GetViewVisibility("Kontrahenci");
            }
            else
            {
                visibility = CardIndexViewVisibility.Disabled;
            }

            return VerifyAccess(ContractorOperations.ViewCardIndex) && visibility != CardIndexViewVisibility.Disabled;
        }
        #endregion

        #region AddNavigationCommands
        /// <summary>
        /// Adds "Kontrahenci" under "Kartoteki" in the shell navigation, guarded by
        /// CheckCanViewContractorsCardIndex. The command opens the contractors view full screen
        /// with a progress control.
        /// </summary>
        private void AddNavigationCommands()
        {
            shellNavigator.AddNavigationItem("ContractorsNavigationElement", "Kartoteki", "Kontrahenci", new DelegateCommand(() =>
            {
                // Unlike ShowContractorCardIndexViewAsync, this call resolves the user settings
                // service on each click to decide whether the last frame parameters are reused.
                appNavigator.Value.ShowViewAsync<ContractorsCardIndexView>(
                    () => CreateView<ContractorsCardIndexView>(),
                    new OpenViewParams
                    {
                        ViewType = typeof(ContractorsCardIndexView).ToString(),
                        OpenFullScreen = true,
                        Title = "Kontrahenci",
                        ShowProgressControl = true,
                        ProgressDelay = 0,
                        OpenUsingLastFrameParams = UserSettingsHelper.ShouldUseLastFrameParams(container.Resolve<IUserSettingsService>())
                    });
            }), CheckCanViewContractorsCardIndex, 9);

        }

        /// <summary>
        /// Opens the same view as the navigation command, but without OpenUsingLastFrameParams. The
        /// open-form handler uses it and does not await the returned task.
        /// </summary>
        private Task<ContractorsCardIndexView> ShowContractorCardIndexViewAsync()
        {
            return appNavigator.Value.ShowViewAsync<ContractorsCardIndexView>(
                 () => CreateView<ContractorsCardIndexView>(),
                 new OpenViewParams
                 {
                     ViewType = typeof(ContractorsCardIndexView).ToString(),
                     OpenFullScreen = true,
                     Title = "Kontrahenci",
                     ShowProgressControl = true,
                     ProgressDelay = 0
                 }
            );
        }

        /// <summary>
        /// Resolves the view from the container and returns it at once. OnViewCreated is started on
        /// a thread pool task and not awaited, so printOperation can still be null for a moment
        /// after the view appears. An exception inside that task is not observed here.
        /// </summary>
        private T CreateView<T>() where T : Control
        {
            var view = container.Resolve<T>();
            Task.Run(() => OnViewCreated(view));
            return view;
        }

        /// <summary>
        /// For contractors views only, builds a context menu over the registered operations and
        /// keeps its "Toolbar~/!Print" item for NewPrintExecuted. Each new contractors view
        /// replaces the stored item.
        /// </summary>
        private void OnViewCreated(Control view)
        {
            if (view is ContractorsCardIndexView)
            {
                CardIndexContextMenu contextMenu = new CardIndexContextMenu(cardIndexMenuOperationsRegister, "Kontrahenci", "ContextMenu");
                printOperation = contextMenu.GetSpecificMenuItem("Kontrahenci", "Toolbar~/!Print");
            }
        }
        #endregion

        #region RegisterRoutedUICommands
        /// <summary>
        /// Declares the grid commands as command plugins for each DTO type. Their behaviour comes
        /// from the handlers that RegisterRoutedUICommandsHandlers binds to the same routed
        /// commands. Each entry carries a caption, an icon key, the routed command, two flag
        /// lambdas and optional gestures.
        /// </summary>
        private void RegisterRoutedUICommands()
        {
            // ViewContractor is reached by double click or Enter; EditContractor, on the next
            // line, by Ctrl+Enter.
            container.RegisterCommandPlugin<ContractorsCardIndexDTO>("Przeglądaj", "", ContractorsUICommands.ViewContractor, () => false, () => false, new MouseGesture(MouseAction.LeftDoubleClick), new KeyGesture(Key.Return));
            container.RegisterCommandPlugin<ContractorsCardIndexDTO>("_Edytuj", "", ContractorsUICommands.EditContractor, () => false, () => true, new KeyGesture(Key.Return, ModifierKeys.Control));
            container.RegisterCommandPluginSeparator<ContractorsCardIndexDTO>("Separator1", "-", "", ContractorsUICommands.Separator, () => false, () => true);
            container.RegisterCommandPlugin<ContractorsCardIndexDTO>("Z_aznacz wszystkie", "", ContractorsUICommands.SelectAllContractors, () => false, () => true, new KeyGesture(Key.A, ModifierKeys.Control));
            container.RegisterCommandPlugin<ContractorsCardIndexDTO>("Odwróć selekcję", "", ContractorsUICommands.ReverseSelection, () => false, () => true, new KeyGesture(Key.I, ModifierKeys.Control));
            container.RegisterCommandPluginSeparator<ContractorsCardIndexDTO>("Separator2", "-", "", ContractorsUICommands.Separator, () => false, () => true);
            container.RegisterCommandPlugin<ContractorsCardIndexDTO>("_Nowy kontrahent", "", ContractorsUICommands.NewContractor, () => false, () => true, new KeyGesture(Key.N, ModifierKeys.Control));
            container.RegisterCommandPlugin<ContractorsCardIndexDTO>("Kopiuj do s_chowka", "", ContractorsUICommands.CopyContractorToClipboard, () => false, () => true, new KeyGesture(Key.C, ModifierKeys.Control));
            // NewContractor is declared a second time, with an icon and the two flags the other
            // way round. Both entries share Ctrl+N.
            container.RegisterCommandPlugin<ContractorsCardIndexDTO>("_Nowy", "AddIcon2", ContractorsUICommands.NewContractor, () => true, () => false, new KeyGesture(Key.N, ModifierKeys.Control));
            // These entries open submenus built from the "Kontrahenci" menu operations under the
            // given group names. The Excel exports added in
            // CardIndexMenuOperationsRegister_MenuOperationsNeeded use paths that start with
            // "Eksport".
            container.RegisterCommandPluginWithMenu<ContractorsCardIndexDTO>("_Operacje", "OperationsIcon", "Kontrahenci", "Operacje");
            container.RegisterCommandPluginWithMenu<ContractorsCardIndexDTO>("_Zestawienia", "StatementsIcon", "Kontrahenci", "Zestawienia");
            container.RegisterCommandPluginWithMenu<ContractorsCardIndexDTO>("_Wykresy", "SpreadsheetIcon", "Kontrahenci", "Wykresy");
            container.RegisterCommandPluginWithMenu<ContractorsCardIndexDTO>("Ekspor_t", "ExportIcon", "Kontrahenci", "Eksport");
            container.RegisterCommandPlugin<ContractorsCardIndexDTO>("_Import", "ImportIcon", ContractorsUICommands.ImportContractors, () => true, () => false);
            container.RegisterCommandPluginWithMenu<ContractorsCardIndexDTO>("Wydruki", "PrintIcon", "Kontrahenci", "Wydruki");
            container.RegisterCommandPlugin<ContractorsCardIndexDTO>("Odśwież", "RefreshIcon", CardIndexGridControlCommands.Refresh);
            // Adds a preview toggle, aligned right, bound to ShowPreviewCommand with Ctrl+F12.
            container.RegisterCommandPluginWithToggleButton<ContractorsCardIndexDTO>("Podgląd", "", "Contractor", HorizontalAlignment.Right, VerticalAlignment.Center, ContractorsUICommands.ShowPreviewCommand, () => true, new KeyGesture(Key.F12, ModifierKeys.Control));

            // The white-list and VAT payer check grids each get refresh, print (Ctrl+P) and Excel
            // export (Ctrl+E) entries.
            container.RegisterCommandPlugin<WhiteListChecksCardIndexDTO>("Odśwież", "RefreshIcon2", CardIndexGridControlCommands.Refresh);
            container.RegisterCommandPlugin<WhiteListChecksCardIndexDTO>("Wydruki", "PrintIcon", WhiteListChecksUICommands.Print, () => true, () => false, new KeyGesture(Key.P, ModifierKeys.Control));
            container.RegisterCommandPlugin<WhiteListChecksCardIndexDTO>("Export do Excela", "ExcelIcon", WhiteListChecksUICommands.ExportToExcel, () => true, () => false, new KeyGesture(Key.E, ModifierKeys.Control));

            container.RegisterCommandPlugin<VatPayerChecksCardIndexDTO>("Wydruki", "PrintIcon", VatPayerChecksUICommands.Print, () => true, () => false, new KeyGesture(Key.P, ModifierKeys.Control));
            container.RegisterCommandPlugin<VatPayerChecksCardIndexDTO>("Odśwież", "RefreshIcon2", CardIndexGridControlCommands.Refresh);
            container.RegisterCommandPlugin<VatPayerChecksCardIndexDTO>("Export do Excela", "ExcelIcon", VatPayerChecksUICommands.ExportToExcel, () => true, () => false, new KeyGesture(Key.E, ModifierKeys.Control));

        }
        #endregion

        /// <summary>
        /// Binds each routed command to an executed handler and a can-execute handler through the
        /// shell navigator. Print and Excel export for both check grids share one pair of handlers,
        /// which act on whichever CardIndexControl raised the command.
        /// </summary>
        private void RegisterRoutedUICommandsHandlers()
        {
            shellNavigator.RegisterCommand(ContractorsUICommands.NewContractor, NewContractorExecuted, CanExecuteNewContractor);
            shellNavigator.RegisterCommand(ContractorsUICommands.ViewContractor, ViewContractorExecuted, CanExecuteViewContractor);
            shellNavigator.RegisterCommand(ContractorsUICommands.EditContractor, EditContractorExecuted, CanExecuteEditContractor);
            shellNavigator.RegisterCommand(ContractorsUICommands.CopyContractorToClipboard, CopyContractorToClipboardExecuted, CanExecuteCopyContractorToClipboard);
            shellNavigator.RegisterCommand(ContractorsUICommands.PrintProduct, NewPrintExecuted, CanExecuteNewPrint);
            shellNavigator.RegisterCommand(ContractorsUICommands.SelectAllContractors, SelectAllContractorsExecuted, CanExecuteSelectAllContractors);
            shellNavigator.RegisterCommand(ContractorsUICommands.ReverseSelection, ReverseSelectionExecuted, CanExecuteReverseSelection);
            // Preview is delegated to HtmlPreviewCommandHelper for the contractors DTO, with the
            // container passed in for its lookups.
            shellNavigator.RegisterCommand(ContractorsUICommands.ShowPreviewCommand, (sender, e) => HtmlPreviewCommandHelper.Execute<ContractorsCardIndexDTO>(e, container), (sender, e) => HtmlPreviewCommandHelper.CanExecute<ContractorsCardIndexDTO>(e, container));

            shellNavigator.RegisterCommand(WhiteListChecksUICommands.Print, CardIndexPrintExecuted, CanExecuteCardIndexPrint);
            shellNavigator.RegisterCommand(WhiteListChecksUICommands.ExportToExcel, CardIndexExportToExcelExecuted, CanExecuteCardIndexExportToExcel);

            shellNavigator.RegisterCommand(VatPayerChecksUICommands.Print, CardIndexPrintExecuted, CanExecuteCardIndexPrint);
            shellNavigator.RegisterCommand(VatPayerChecksUICommands.ExportToExcel, CardIndexExportToExcelExecuted, CanExecuteCardIndexExportToExcel);
            shellNavigator.RegisterCommand(VatPayerChecksUICommands.ExportToExcel, CardIndexExportToExcelExecuted, CanExecuteCardIndexExportToExcel);
            shellNavigator.RegisterCommand(ContractorsUICommands.ImportContractors, ImportContractorsExecuted, CanExecuteImportContractors);
        }

        #region RoutedUICommands handlers
        /// <summary>
        /// Converts the command sender with Ensure. Every caller applies ?. to the result, so a
        /// null skips the action.
        /// </summary>
        private CardIndexControl CardIndexControlCast(object sender)
        {
            return sender.Ensure<CardIndexControl>();
        }

        private void CanExecuteCardIndexExportToExcel(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CardIndexExportToExcelExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            CardIndexControlCast(sender)?.ExportGridDataToExcel();
        }

        private void CanExecuteCardIndexPrint(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Print for the check grids is a PDF export of the grid data; the false argument is passed
        /// through as given.
        /// </summary>
        private void CardIndexPrintExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            CardIndexControlCast(sender)?.ExportGridDataToPdf(false);
        }

        /// <summary>
        /// Enabled only for a CardIndexCommandParam whose current item id is above 0. For any other
        /// parameter, CanExecute is left untouched, and in WPF it starts out false.
        /// </summary>
        private void CanExecuteViewContractor(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Parameter is CardIndexCommandParam)
            {
                var pars = e.Parameter as CardIndexCommandParam;
                e.CanExecute = pars.CurrentItemId > 0;
            }
        }

        /// <summary>
        /// Builds OpenEditFormArgs for the "Kontrahent" form. The caller's named params are copied
        /// first, then DataName and TableName are added; DataName is the key the web view path in
        /// CardIndexOpenFormExecuted reads. The form opens through cardIndexFormsNavigator, where
        /// this module's handler is registered.
        /// </summary>
        private void OpenContractorForm(FormState formState, IEnumerable<object> openArgs, Dictionary<string, object> namedParams = null)
        {
            OpenEditFormArgs args = new OpenEditFormArgs("Kontrahent", formState, openArgs);
            if (namedParams != null)
            {
                foreach (var param in namedParams.Keys)
                {
                    args.NamedParams.Add(param, namedParams[param]);
                }
            }

            args.NamedParams.Add("DataName", "Contractor");
            args.NamedParams.Add("TableName", "KH");

            // Saves the item id as the last viewed item for "Kontrahenci" before the form opens.
            // The returned task is not awaited.
            lastViewedItemsRepository.Value.SaveLastViewedItemsAsync("Kontrahenci", args.ItemId);

            cardIndexFormsNavigator.OpenForm(args);
        }

        /// <summary>
        /// Viewing needs ViewContractor. Without it, the user gets a warning naming their login and
        /// nothing opens. The selected rows reach the form as pars.Sources.
        /// </summary>
        private void ViewContractorExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (!VerifyAccess(ContractorOperations.ViewContractor))
            {
                showMessage.Value.ShowWarning($"Użytkownik '{loginService.Value.CurrentUser.Login}' nie ma prawa przeglądania danych kontrahenta.");
                return;
            }

            if (e.Parameter is CardIndexCommandParam)
            {
                var pars = e.Parameter as CardIndexCommandParam;
                OpenContractorForm(FormState.View, pars.Sources);
            }
        }

        private void CanExecuteSelectAllContractors(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void SelectAllContractorsExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            CardIndexControlCast(sender)?.SelectAll();
        }

        private void CanExecuteReverseSelection(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void ReverseSelectionExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            CardIndexControlCast(sender)?.ReverseSelection();
        }

        private void CanExecuteCopyContractorToClipboard(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CopyContractorToClipboardExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            CardIndexControlCast(sender)?.CopyToClipboard();
        }

        /// <summary>
        /// Needs both ViewContractor and EditContractor, both answered through the cache, and then
        /// a current item id above 0. Example: a user holding only ViewContractor gets CanExecute
        /// false even on a selected row.
        /// </summary>
        private void CanExecuteEditContractor(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!VerifyAccess(ContractorOperations.ViewContractor) || !VerifyAccess(ContractorOperations.EditContractor))
            {
                e.CanExecute = false;
                return;
            }

            if (e.Parameter is CardIndexCommandParam)
            {
                var pars = e.Parameter as CardIndexCommandParam;
                e.CanExecute = pars.CurrentItemId > 0;
            }
        }

        /// <summary>
        /// Repeats the rights checks from the can-execute handler. A failed check, or a parameter
        /// of another type, just does nothing, with no message.
        /// </summary>
        private void EditContractorExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is CardIndexCommandParam && VerifyAccess(ContractorOperations.ViewContractor) && VerifyAccess(ContractorOperations.EditContractor))
            {
                var pars = e.Parameter as CardIndexCommandParam;
                OpenContractorForm(FormState.Edit, pars.Sources);
            }
        }

        /// <summary>
        /// Creating a contractor needs only EditContractor. When that right is missing and the
        /// command comes from a CommandButton (exact type, not a subclass), the button's tooltip is
        /// set to say why it is disabled.
        /// </summary>
        private void CanExecuteNewContractor(object sender, CanExecuteRoutedEventArgs e)
        {
            var canCreateNewContractor = VerifyAccess(ContractorOperations.EditContractor);
            if (!canCreateNewContractor && e.OriginalSource.GetType() == typeof(CommandButton))
            {
                var button = (CommandButton)e.OriginalSource;
                button.ToolTip = "Użytkownik nie ma prawa modyfikacji danych oraz dodawania nowego kontrahenta";
            }

            e.CanExecute = canCreateNewContractor;
        }

        /// <summary>
        /// Opens an empty contractor form, prefilled with the kind and catalog selected in the card
        /// index when the helper finds them. Without the right it returns silently. With a
        /// parameter that is not a CardIndexCommandParam, it passes null sources and an empty
        /// dictionary.
        /// </summary>
        private void NewContractorExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (!VerifyAccess(ContractorOperations.EditContractor)) return;

            Dictionary<string, object> namedParams = new Dictionary<string, object>();
            var pars = e.Parameter as CardIndexCommandParam;
            if (pars != null)
            {
                var kindId = CardIndexPluginsDataHelper.GetSelectedKindId(pars, false);
                var catalogId = CardIndexPluginsDataHelper.GetSelectedCatalogId(pars, false);
                if (kindId != null)
                {
                    namedParams.Add("KindId", kindId);
                }

                if (catalogId != null)
                {
                    namedParams.Add("CatalogId", catalogId);
                }

            }

            OpenContractorForm(FormState.New, pars?.Sources, namedParams);
        }

        /// <summary>
        /// Uses the same rule as viewing, a current item id above 0 on a CardIndexCommandParam,
        /// with no permission check.
        /// </summary>
        private void CanExecuteNewPrint(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Parameter is CardIndexCommandParam)
            {
                var pars = e.Parameter as CardIndexCommandParam;
                e.CanExecute = pars.CurrentItemId > 0;
            }
        }

        /// <summary>
        /// Reuses the toolbar print operation captured in OnViewCreated: its command parameter gets
        /// the current selection as sources, and its command runs with that parameter. If no
        /// contractors view has been created yet, or the parameter has the wrong type, nothing
        /// happens.
        /// </summary>
        private void NewPrintExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            CardIndexCommandParam pars = e.Parameter as CardIndexCommandParam;

            if (printOperation != null && printOperation.CommandParameter != null && pars != null)
            {
                printOperation.CommandParameter.SetSources(pars.Sources);
                printOperation.Command.Execute(printOperation.CommandParameter);
            }
        }

        private void CanExecuteImportContractors(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        #endregion

        #region Eksport

        /// <summary>
        /// Asks the database directly whether the current user has a row in STUserRightsGroups
        /// whose ContractorRightGroup equals the element id of the fixed GUID. It returns true when
        /// any value comes back. It bypasses the permission cache and opens its own connection.
        /// </summary>
        public bool VerifyAccessToUserRightGroups()
        {
            object result;
            using (var conn = new SqlConnection(ConnectionStringSupplier.SAConnectionString))
            {
                conn.Open();
                SqlCommand sqlComm = new SqlCommand("SELECT ContractorRightGroup from SSCommon.STUserRightsGroups WHERE UserId = @UserId and ContractorRightGroup = (SELECT ElementId FROM SSCommon.STElements WHERE Guid = '9EC27EE2-B233-4C3A-9A79-CA6965831588')", conn);
                sqlComm.Parameters.AddWithValue("@UserId", loginService.Value.CurrentUser.Id);
                result = sqlComm.ExecuteScalar();
            }

            return result != null;
        }
        /// <summary>
        /// Import needs three rights, checked in this order: ExportContractors, EditContractor,
        /// ViewContractor. The first one missing is reported and the import stops. Any exception
        /// from picking, reading or saving ends in an error message carrying the exception text.
        /// </summary>
        private void ImportContractorsExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (!VerifyAccess(ContractorOperations.ExportContractors))
            {
                showMessage.Value.ShowWarning($"Użytkownik '{loginService.Value.CurrentUser.Login}' nie ma prawa do przeprowadzania operacji importu lub eksportu danych.");
                return;
            }

            if (!VerifyAccess(ContractorOperations.EditContractor))
            {
                showMessage.Value.ShowError($"Użytkownik '{loginService.Value.CurrentUser.Login}' nie ma prawa modyfikacji danych oraz dodawania nowego kontrahenta");
                return;
            }

            if (!VerifyAccess(ContractorOperations.ViewContractor))
            {
                showMessage.Value.ShowError($"Użytkownik '{loginService.Value.CurrentUser.Login}' nie ma prawa do przeglądania kontrahentów");
                return;
            }

            try
            {
                using (var openFileDialog = new System.Windows.Forms.OpenFileDialog())
                {
                    openFileDialog.Filter = "Dokument programu Excel|*.xlsx|Dokument programu Excel 97-2003|*.xls|Plik CSV|*.csv";
                    openFileDialog.Multiselect = false;
                    openFileDialog.Title = "Importowanie kontrahentów";
                    // Any dialog result other than Cancel counts as a choice of file.
                    if (openFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.Cancel)
                    {
                        var path = new FileInfo(openFileDialog.FileName);
                        // The extensions the dialog offers are read in any letter case; any other
                        // file is ignored without a message.
                        var extension = path.Extension.ToLowerInvariant();
                        if (extension == ".xls" || extension == ".xlsx" || extension == ".csv")
                        {
                            // The stream is opened read-only and stays open for the whole import,
                            // including the mapping window and every save. It is closed on return
                            // or on exception.
                            using (var stream = File.Open(openFileDialog.FileName, FileMode.Open, FileAccess.Read))
                            {
                                SaveContractorsFromXlsFile(stream);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An import stopped by an exception turns the shell's progress indicator off here.
                container.Resolve<IOperationProgressService>().IsOperationInProgress = false;
                showMessage.Value.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Matches the marker by name, ignoring case. A match with a non-zero Id sets MarkerId. A
        /// match with Id 0 leaves the marker unchanged and adds no warning. No match adds a
        /// warning. A null or empty list does nothing at all. Example: "vip" matches an element
        /// named "VIP".
        /// </summary>
        void SetContractorMarkerId(Sage.PL.Common.Business.Interfaces.Metadata.DTO.Contractor contractor, List<CmnDictionaryElement> markerList, string markerName, List<string> saveWarnings)
        {
            if (markerList != null && markerList.Count > 0)
            {
                var marker = markerList.Where(x => x.Name.ToLower() == markerName.ToLower()).FirstOrDefault();
                if (marker != null)
                {
                    if (marker.Id != 0)
                        contractor.MarkerId.Value = marker.Id;
                }
                else
                    saveWarnings.Add($"Zaimportowano kontrahenta o kodzie {contractor.Shortcut.Value} ze znacznikiem który nie istnieje w bazie.");
            }
        }

        /// <summary>
        /// Exact, case-sensitive match on the element name. The result 0 means no match or no list,
        /// and the caller then leaves the kind as it was. Example: "Klient" matches only "Klient",
        /// not "klient".
        /// </summary>
        int GetContractorKindId(List<CmnDictionaryElement> contractorKinds, string kindName)
        {
            if (contractorKinds != null && contractorKinds.Count > 0)
            {
                var kindRecord = contractorKinds.FirstOrDefault(x => x.Name == kindName);
                if (kindRecord == null)
                {
                    return 0;
                }
                return kindRecord.Id;
            }

            return 0;
        }

        /// <summary>
        /// Looks up a catalog id by its full directory path, counting only directories that are
        /// also contractor catalogs. The (int) cast expects the id column to come back as an int.
        /// </summary>
        private int GetContractorCatalogId(string catalogName)
        {
            object result;
            using (var connection = new SqlConnection(ConnectionStringSupplier.SAConnectionString))
            {
                connection.Open();
                SqlCommand sqlComm = new SqlCommand("SELECT d.id FROM HM.Directories d " +
                    "INNER JOIN HM.ContractorCatalog cc ON cc.id = d.id WHERE d.path = @catalogName", connection);
                sqlComm.Parameters.AddWithValue("@catalogName", catalogName);
                result = sqlComm.ExecuteScalar();
            }

            if (result == null)
            {
                //root
                return 2100;
            }
            // With no such path, the method falls back to 2100, the root, so the contractor still
            // gets a catalog.
            return (int)result;
        }

        /// <summary>
        /// Finds a payment registry by shortcut. The registry side is trimmed and lowercased; the
        /// given name is lowercased, and the caller has already trimmed it. Example: "bank" matches
        /// a shortcut "BANK ". It returns 0 when nothing matches. The list must not be null, or
        /// foreach throws and ends the import.
        /// </summary>
        int GetPayRegistryId(List<Sage.PL.Common.Metadata.API.DTO.TradeDictionaryElement> paymentRegisters, string payRegistryName)
        {
            int payRegistryId = 0;
            foreach (var record in paymentRegisters)
            {
                if (record.Shortcut.Trim().ToLower() == payRegistryName.ToLower())
                {
                    payRegistryId = record.Id;
                    break;
                }
            }

            return payRegistryId;
        }

        /// <summary>
        /// Unlike the registry lookup, this match is exact: no trim on the form's shortcut and no
        /// case folding, so "przelew" does not match "Przelew". No match gives 0, which the caller
        /// stores as it is.
        /// </summary>
        int GetPaymentFormId(List<Sage.PL.Common.Metadata.API.DTO.TradeDictionaryElement> paymentForms, string paymentFormName)
        {
            int paymentFormId = 0;
            foreach (var paymentForm in paymentForms)
            {
                if (paymentForm.Shortcut == paymentFormName)
                {
                    paymentFormId = paymentForm.Id;
                    break;
                }
            }
            return paymentFormId;
        }

        /// <summary>
        /// Sets the credit-limit currency only when the name matches a currency other than PLN,
        /// ignoring case and the dictionary side's surrounding spaces. The value stored is the
        /// dictionary's own shortcut. Example: "eur" matched against "EUR" stores "EUR". "PLN" is
        /// never a match, so it always gives a warning. An empty name does nothing.
        /// </summary>
        public void SetLimitCurrency(Sage.PL.Common.Business.Interfaces.Metadata.DTO.Contractor contractor, List<CmnDictionaryElement> allCurrencies, string currencyName, List<string> saveWarnings)
        {
            var exist = false;
            if (!string.IsNullOrEmpty(currencyName))
            {
                foreach (var currency in allCurrencies.Where(x => x.Shortcut != "PLN"))
                {
                    if (currency.Shortcut.Trim().ToLower() == currencyName.ToLower())
                    {
                        exist = true;
                        currencyName = currency.Shortcut;
                        break;
                    }
                }

                if (exist == true)
                    contractor.LimitCurrency.Value = currencyName;
                else
                    saveWarnings.Add($"Zaimportowano kontrahenta o kodzie {contractor.Shortcut.Value} z walutą limitu kredytu która nie istnieje w bazie.");
            }
        }


        /// <summary>
        /// Builds the target list for the mapping window. It starts with a fixed set of contractor
        /// fields, each with the key the importer branches on and a caption, then adds one entry
        /// per editable custom field, keyed "CF_" plus its symbol. The fixed captions are the
        /// headers ExportContractorToExcel writes. Name and Shortcut are the only entries coloured
        /// red.
        /// </summary>
        public List<ImportMapping> CreateCardFieldsList()
        {
            // Dodaje listę właściwości kartoteki
            var cardFields = new List<ImportMapping>();
            cardFields.Add(new ImportMapping("Name", "Nazwa", "", Colors.Red, null));
            cardFields.Add(new ImportMapping("Shortcut", "Kod", "", Colors.Red, null));
            cardFields.Add(new ImportMapping("Subject", "Podmiot", "", Colors.Black, null));
            cardFields.Add(new ImportMapping("Nip", "NIP", "", Colors.Black, null));
            cardFields.Add(new ImportMapping("Regon", "REGON", "", Colors.Black, null));
            cardFields.Add(new ImportMapping("Pesel", "PESEL", "", Colors.Black, null));
            cardFields.Add(new ImportMapping("Vies", "Zarejestrowany w VIES", "", Colors.Black, null));
            cardFields.Add(new ImportMapping("VatPayerActive", "Podatnik VAT czynny", "", Colors.Black, null));
            cardFields.Add(new ImportMapping("LinkedUnit", "Jednostka powiązana", "", Colors.Black, null));
            cardFields.Add(new ImportMapping("PostalCode", "Kod pocztowy", "", Colors.Black, null));
            cardFields.Add(new ImportMapping("Place", "Miejscowość", "", Colors.Black, null));
            cardFields.Add(new ImportMapping("Street", "Ulica", "", Colors.Black, null));
            cardFields.Add(new ImportMapping("HouseNo", "Nr budynku", "", Colors.Black, null));
            cardFields.Add(new ImportMapping("ApartmentNo", "Nr lokalu", "", Colors.Black, null));
            cardFields.Add(new ImportMapping("Province", "Województwo", "", Colors.Black, null));
            cardFields.Add(new ImportMapping("Country", "Kraj", "", Colors.Black, null));
            cardFields.Add(new ImportMapping("FirstName", "Imię", "", Colors.Black, null));
            cardFields.Add(new ImportMapping("SurName", "Nazwisko", "", Colors.Black, null));
            cardFields.Add(new ImportMapping("Telephone1", "Telefon 1", "", Colors.Black, null));
            cardFields.Add(new ImportMapping("Telephone2", "Telefon 2", "", Colors.Black, null));
            cardFields.Add(new ImportMapping("Fax", "Fax", "", Colors.Black, null));
            cardFields.Add(new ImportMapping("Email", "Email", "", Colors.Black, null));
            cardFields.Add(new ImportMapping("PayRegistryId", "Rejestr płatności", "", Colors.Black, null));
            cardFields.Add(new ImportMapping("PaymentFormId", "Forma płatności", "", Colors.Black, null));
            cardFields.Add(new ImportMapping("DiscountPercent", "% Rabatu", "", Colors.Black, null));
            cardFields.Add(new ImportMapping("IsLimitActive", "Limit kredytu", "", Colors.Black, null));
            cardFields.Add(new ImportMapping("LimitCurrency", "Waluta limitu kredytu", "", Colors.Black, null));
            cardFields.Add(new ImportMapping("LimitValue", "Kwota limitu", "", Colors.Black, null));
            cardFields.Add(new ImportMapping("PriceNegotiation", "Negocjacja cen", "", Colors.Black, null));
            cardFields.Add(new ImportMapping("CatalogId", "Katalog", "", Colors.Black, null));
            cardFields.Add(new ImportMapping("ContractorKindId", "Rodzaj", "", Colors.Black, null));
            cardFields.Add(new ImportMapping("MarkerId", "Znacznik", "", Colors.Black, null));
            cardFields.Add(new ImportMapping("IsActive", "Aktywność", "", Colors.Black, null));
            cardFields.Add(new ImportMapping("Notice", "Notatka", "", Colors.Black, null));


            // dodawanie wymiarów użytkownika do listy właściwości

            var emptyContractor = container.Resolve<IMetadataDTOFactory>().Empty<Sage.PL.Common.Business.Interfaces.Metadata.DTO.Contractor>();

            // Read-only custom fields are left out, matching the filter used by the import loop.
            // Every CF_ key offered here therefore has a definition the importer can find.
            List<CustomFieldDefinition> userCustomFieldsDefinitions = emptyContractor.GetCustomFieldsDefinitions().Where(d => !d.IsReadOnly).ToList();

            foreach (CustomFieldDefinition cfd in userCustomFieldsDefinitions)
            {
                // Example: a custom field with symbol REG yields the key "CF_REG", shown under its
                // description. The key is passed as both the first and the last argument.
                string databaseField = "CF_" + cfd.Symbol;
                cardFields.Add(new ImportMapping(databaseField, cfd.Description, "", Colors.Black, databaseField));
            }

            return cardFields;
        }

        /// <summary>
        /// Lists the file's column names for the mapping window. It also deletes from the table
        /// every column whose name contains the prefix SaveContractorsFromXlsFile gives to columns
        /// with no header. The index steps back after a removal because the next column has moved
        /// into slot j. Example: columns A, EmptyColumnNameToDelete1, B leave the table with A and
        /// B, and the method returns [A, B], so the later row loop walks only the kept columns.
        /// </summary>
        public List<string> CreateImportFieldsList(DataTable dataTable)
        {
            var fields = new List<string>();
            for (int j = 0; j < dataTable.Columns.Count; j++)
            {
                var column = dataTable.Columns[j];
                var field = dataTable.Columns[j].ToString();

                if (field.Contains("EmptyColumnNameToDelete"))
                {
                    dataTable.Columns.Remove(column);
                    j--;
                }
                else
                {
                    fields.Add(field);
                }
            }
            return fields;
        }

        /// <summary>
        /// Runs the whole import. One sheet is read into a table with its first row as headers, and
        /// the user maps file columns to contractor fields. Each row then becomes a contractor:
        /// created if its code is new, otherwise read and updated. Each row is saved in its own
        /// transaction, so an exception mid-run leaves earlier rows saved and skips the summary.
        /// </summary>
        private MessageResult SaveContractorsFromXlsFile(FileStream stream)
        {

            var recordImported = 0;
            var saveErrors = new List<string>();
            var saveWarnings = new List<string>();
            List<string> contractorWarnings = new List<string>();
            ImportMappingWindow importMappingWindow;
            List<ImportMapping> importMapping = new List<ImportMapping>();
            IOperationProgressService opProgress = container.Resolve<IOperationProgressService>();

            // Files ending in .csv, in any case, get the CSV reader. Everything else goes to
            // CreateReader, which picks the Excel format from the file content.
            using (IExcelDataReader reader = Path.GetExtension(stream.Name).Equals(".csv", StringComparison.OrdinalIgnoreCase) ? ExcelReaderFactory.CreateCsvReader(stream) : ExcelReaderFactory.CreateReader(stream))
            {
                // UseHeaderRow turns the first row into column names. Columns with an empty header
                // get names starting with EmptyColumnNameToDelete, which CreateImportFieldsList
                // removes.
                var dataSet = reader.AsDataSet(new ExcelDataSetConfiguration() { ConfigureDataTable = _ => new ExcelDataTableConfiguration() { UseHeaderRow = true, EmptyColumnNamePrefix = "EmptyColumnNameToDelete" } });
                // Exactly one sheet is accepted. A workbook with more sheets is rejected with a
                // hint that points to the special export as a sample.
                if (dataSet.Tables.Count != 1)
                {
                    return showMessage.Value.ShowError($"Nieprawidłowe formatowanie pliku .xls lub dodatkowy arkusz z danymi. Przykładowy format pliku można pobrać eksportując kontrahentów 'Eksportem specjalnym do excela'.");
                }
                var dataTable = dataSet.Tables[0];
                importMappingWindow = new ImportMappingWindow(ImportSchemeType.None, CreateCardFieldsList(), CreateImportFieldsList(dataTable));
                // Any result other than OK from the mapping window skips loading and saving. The
                // checks after the using block then decide what, if anything, is shown.
                if (importMappingWindow.ShowImportWindow() == MessageResult.OK)
                {
                    importMapping = importMappingWindow.GetImportMappingList();
                    using (new WaitCursor())
                    {
                        // With no mapped field, nothing is loaded or saved; the message about the
                        // missing mapping is shown after the using block.
                        if (importMappingWindow.MappingExists())
                        {

                            var contractorsNotesRepo = container.Resolve<IContractorsNotesRepository>();

                            var cmnDictionaryRepository = container.Resolve<ICmnDictionaryRepository>();
                            // Dictionaries and trade lists are loaded once per import and shared
                            // by every row. The exception is dictionary-backed custom fields,
                            // which are fetched per cell.
                            var markersDict = cmnDictionaryRepository.Get(ContractorMarkerDictionaryGuid).Elements.ToList();
                            var kindsDict = cmnDictionaryRepository.Get(ContractorKindsDictionaryGuid).Elements.ToList();
                            var currencyDict = cmnDictionaryRepository.Get(CurrenciesDictGuid).Elements.ToList();
                            var tradeDictionaryElementsService = container.Resolve<ITradeDictionaryElementsService>();
                            // The as casts yield null when GetElements returns another collection
                            // type, and GetPayRegistryId and GetPaymentFormId iterate these lists
                            // directly.
                            var paymentRegisters = tradeDictionaryElementsService.GetElements("PaymentRegistries", null) as List<Sage.PL.Common.Metadata.API.DTO.TradeDictionaryElement>;
                            var paymentForms = tradeDictionaryElementsService.GetElements("PaymentForms", null) as List<Sage.PL.Common.Metadata.API.DTO.TradeDictionaryElement>;

                            // Progress runs from 0 to the row count but advances only for saved
                            // rows, so failed rows leave it short of the maximum.
                            opProgress.IsOperationInProgress = true;
                            opProgress.Text = $"Trwa import {dataTable.Rows.Count} kontrahentów ... ";
                            opProgress.Minimum = 0;
                            opProgress.Maximum = dataTable.Rows.Count;

                            IMetadataDTOFactory dtoFactory = container.Resolve<IMetadataDTOFactory>();
                            Sage.PL.Common.Business.Interfaces.Metadata.DTO.Contractor templateContractor = dtoFactory.Empty<Sage.PL.Common.Business.Interfaces.Metadata.DTO.Contractor>();
                            // New() is called once on the template, and each row works on a clone
                            // of it, so every new contractor starts from the same defaults. A
                            // failing New() aborts the import before any row is read.
                            if (templateContractor.New().IsError)
                            {
                                throw new Exception("Błąd tworzenia nowego kontrahenta.");
                            }

                            var userCustomFieldsDefinitions = templateContractor.GetCustomFieldsDefinitions().Where(d => !d.IsReadOnly).ToList();

                            for (var i = 0; i < dataTable.Rows.Count; i++)
                            {
                                // Warnings are collected per row and copied into saveWarnings only
                                // if the row is saved.
                                var contractor = dtoFactory.Clone<Sage.PL.Common.Business.Interfaces.Metadata.DTO.Contractor>(templateContractor);
                                contractorWarnings.Clear();

                                object shortcut = null;
                                // The code column is found through the mapping whose key is
                                // Shortcut. An empty cell arrives as DBNull, which is not null, so
                                // the lookup below still runs, with an empty code.
                                var importFieldKod = importMapping.Where(x => x.DatabaseField == "Shortcut").FirstOrDefault();
                                if (importFieldKod != null && !string.IsNullOrEmpty(importFieldKod.ImportField))
                                {
                                    shortcut = dataTable.Rows[i][importFieldKod.ImportField];
                                    contractor.Shortcut.Value = shortcut.ToString();
                                }

                                // A code that already exists in STContractors turns the row into
                                // an update: the clone is re-read from that id, and the mapped
                                // columns then overwrite its fields. A failed read throws and ends
                                // the whole import.
                                if (shortcut != null)
                                {
                                    object contractorIdByShortcutResult;
                                    using (var dBConn = new SqlConnection(ConnectionStringSupplier.SAConnectionString))
                                    {
                                        dBConn.Open();
                                        SqlCommand sqlComm = new SqlCommand("select id from SSCommon.STContractors where Shortcut = @shortcut;", dBConn);
                                        sqlComm.Parameters.AddWithValue("@shortcut", shortcut.ToString());
                                        contractorIdByShortcutResult = sqlComm.ExecuteScalar();
                                    }

                                    if (contractorIdByShortcutResult != null)
                                    {
                                        if (contractor.Read((int)contractorIdByShortcutResult).IsError)
                                        {
                                            throw new Exception("Błąd odczytu kontrahenta o kodzie " + contractor.Shortcut.Value + ".");
                                        }
                                    }
                                }

                                // Set by the Country column when the display value reads back
                                // empty. Such a row is reported as an error and not saved.
                                var incorrectCountry = false;

                                var contractorNote = string.Empty;
                                // Columns are walked in sheet order, so later columns see what
                                // earlier ones set; FirstName and SurName depend on Subject. Blank
                                // or whitespace-only cells, and unmapped columns, leave the field
                                // as it came from the template or the existing record.
                                for (var j = 0; j < dataTable.Columns.Count; j++)
                                {
                                    var columnName = dataTable.Columns[j].ColumnName;
                                    var dataToImport = dataTable.Rows[i][j];
                                    // Each column finds its mapping by its header text. A mapping
                                    // with an empty ImportField is treated as unmapped.
                                    var importField = importMapping.Where(x => x.ImportField == columnName).FirstOrDefault();
                                    if (!string.IsNullOrWhiteSpace(dataToImport.ToString()) && importField != null && !string.IsNullOrEmpty(importField.ImportField))
                                    {
                                        if (importField.DatabaseField == "MarkerId")
                                        {
                                            SetContractorMarkerId(contractor, markersDict, dataToImport.ToString().Trim(), contractorWarnings);
                                        }
                                        else if (importField.DatabaseField == "Name")
                                        {
                                            contractor.Name.Value = dataToImport.ToString().Trim();
                                        }
                                        else if (importField.DatabaseField == "Subject")
                                            contractor.Subject.Value = dataToImport.ToString().Trim();
                                        else if (importField.DatabaseField == "Nip")
                                            contractor.Nip.Value = dataToImport.ToString().Trim();
                                        else if (importField.DatabaseField == "Regon")
                                            contractor.Regon.Value = dataToImport.ToString().Trim();
                                        else if (importField.DatabaseField == "Pesel")
                                            contractor.Pesel.Value = dataToImport.ToString().Trim();
                                        else if (importField.DatabaseField == "Vies")
                                        {
                                            // Boolean columns are true only for the text "true",
                                            // in any case, after trimming. Excel boolean cells
                                            // format as "True" and qualify, while "1", "tak" or
                                            // "yes" all store false.
                                            if (dataToImport.ToString().Trim().ToLower() == "true")
                                                contractor.Vies.Value = true;
                                            else
                                                contractor.Vies.Value = false;
                                        }
                                        else if (importField.DatabaseField == "VatPayerActive")
                                        {
                                            if (dataToImport.ToString().Trim().ToLower() == "true")
                                                contractor.VatPayerActive.Value = true;
                                            else
                                                contractor.VatPayerActive.Value = false;
                                        }
                                        else if (importField.DatabaseField == "LinkedUnit")
                                        {
                                            if (dataToImport.ToString().Trim().ToLower() == "true")
                                                contractor.LinkedUnit.Value = true;
                                            else
                                                contractor.LinkedUnit.Value = false;
                                        }
                                        else if (importField.DatabaseField == "PostalCode")
                                            contractor.MainAddress.PostalCode.Value = dataToImport.ToString().Trim();
                                        else if (importField.DatabaseField == "Place")
                                            contractor.MainAddress.Place.Value = dataToImport.ToString().Trim();
                                        else if (importField.DatabaseField == "Street")
                                            contractor.MainAddress.Street.Value = dataToImport.ToString().Trim();
                                        else if (importField.DatabaseField == "HouseNo")
                                            contractor.MainAddress.HouseNo.Value = dataToImport.ToString().Trim();
                                        else if (importField.DatabaseField == "ApartmentNo")
                                            contractor.MainAddress.ApartmentNo.Value = dataToImport.ToString().Trim();
                                        else if (importField.DatabaseField == "Province")
                                            contractor.MainAddress.Province.Value = dataToImport.ToString().Trim();
                                        else if (importField.DatabaseField == "Country")
                                        {
                                            // The display value is assigned from the text and read
                                            // back. If it is empty after the assignment, the
                                            // country counts as not accepted.
                                            contractor.MainAddress.Country.DisplayValue = dataToImport.ToString().Trim();
                                            incorrectCountry = string.IsNullOrEmpty(contractor.MainAddress.Country.DisplayValue);
                                        }
                                        else if (importField.DatabaseField == "FirstName")
                                        {
                                            // The names go to the contractor itself when Subject
                                            // contains "osoba fizyczna" (any case) at this point,
                                            // otherwise to its contact person. The Subject column
                                            // must therefore come earlier in the sheet, or the
                                            // record must already hold it. Example: Subject "Osoba
                                            // fizyczna" placed before Imię puts the first name on
                                            // the contractor itself.
                                            if (!string.IsNullOrEmpty(contractor.Subject.ToString()) && contractor.Subject.ToString().ToLower().Contains("osoba fizyczna"))
                                            {
                                                contractor.FirstName.Value = dataToImport.ToString().Trim();
                                            }
                                            else
                                            {
                                                contractor.ContactPerson.FirstName.Value = dataToImport.ToString().Trim();
                                            }
                                        }
                                        else if (importField.DatabaseField == "SurName")
                                        {
                                            if (!string.IsNullOrEmpty(contractor.Subject.ToString()) && contractor.Subject.ToString().ToLower().Contains("osoba fizyczna"))
                                            {
                                                contractor.SurName.Value = dataToImport.ToString().Trim();
                                            }
                                            else
                                            {
                                                contractor.ContactPerson.SurName.Value = dataToImport.ToString().Trim();
                                            }
                                        }
                                        else if (importField.DatabaseField == "Telephone1")
                                            contractor.ContactPerson.Telephone1.Value = dataToImport.ToString().Trim();
                                        else if (importField.DatabaseField == "Telephone2")
                                            contractor.ContactPerson.Telephone2.Value = dataToImport.ToString().Trim();
                                        else if (importField.DatabaseField == "Fax")
                                            contractor.ContactPerson.Fax.Value = dataToImport.ToString().Trim();
                                        else if (importField.DatabaseField == "Email")
                                            contractor.ContactPerson.Email.Value = dataToImport.ToString().Trim();
                                        else if (importField.DatabaseField == "PayRegistryId")
                                        {
                                            // An unknown registry shortcut stores 0 rather than
                                            // keeping the old value, and adds no warning.
                                            contractor.PayRegistryId.Value = GetPayRegistryId(paymentRegisters, dataToImport.ToString().Trim());
                                        }
                                        else if (importField.DatabaseField == "PaymentFormId")
                                        {
                                            contractor.PaymentFormId.Value = GetPaymentFormId(paymentForms, dataToImport.ToString().Trim());
                                        }
                                        else if (importField.DatabaseField == "DiscountPercent")
                                        {
                                            // Parsed with double.TryParse under the current
                                            // culture. A value that fails leaves the field
                                            // unchanged and adds a warning naming the column.
                                            if (double.TryParse(dataToImport.ToString().Trim(), out double val))
                                            {
                                                contractor.DiscountPercent.Value = val;
                                            }
                                            else
                                            {
                                                contractorWarnings.Add($"Zaimportowano kontrahenta o kodzie {contractor.Shortcut.Value} z pominięciem pola {importField.ImportField}, którego wartość ma zły typ.");
                                            }
                                        }
                                        else if (importField.DatabaseField == "IsLimitActive")
                                        {
                                            if (dataToImport.ToString().Trim().ToLower() == "true")
                                                contractor.IsLimitActive.Value = true;
                                            else
                                                contractor.IsLimitActive.Value = false;
                                        }
                                        else if (importField.DatabaseField == "LimitCurrency")
                                        {
                                            SetLimitCurrency(contractor, currencyDict, dataToImport.ToString().Trim(), contractorWarnings);
                                        }
                                        else if (importField.DatabaseField == "LimitValue")
                                        {
                                            if (double.TryParse(dataToImport.ToString().Trim(), out double val))
                                            {
                                                contractor.LimitValue.Value = val;
                                            }
                                            else
                                            {
                                                contractorWarnings.Add($"Zaimportowano kontrahenta o kodzie {contractor.Shortcut.Value} z pominięciem pola {importField.ImportField}, którego wartość ma zły typ.");
                                            }
                                        }
                                        else if (importField.DatabaseField == "PriceNegotiation")
                                        {
                                            if (dataToImport.ToString().Trim().ToLower() == "true")
                                                contractor.PriceNegotiation.Value = true;
                                            else
                                                contractor.PriceNegotiation.Value = false;
                                        }
                                        else if (importField.DatabaseField == "Status")
                                            contractor.Status.Value = dataToImport.ToString();
                                        else if (importField.DatabaseField == "ContractorKindId")
                                        {
                                            int contractorKindId = GetContractorKindId(kindsDict, dataToImport.ToString().Trim());
                                            if (contractorKindId != 0)
                                            {
                                                contractor.ContractorKindId.Value = contractorKindId;
                                            }
                                        }
                                        else if (importField.DatabaseField == "CatalogId")
                                        {
                                            // The path is used untrimmed. A lone backslash, which
                                            // getContractorCatalogPath writes when a catalog has
                                            // no path, is skipped so the field keeps its current
                                            // value. Any other unknown path stores 2100.
                                            var catalogPath = dataToImport.ToString();
                                            if (catalogPath != "\\")
                                            {
                                                contractor.CatalogId.Value = GetContractorCatalogId(catalogPath);
                                            }
                                        }
                                        else if (importField.DatabaseField == "IsActive")
                                        {
                                            // IsActive is a plain property rather than a .Value
                                            // field, but the same "true" rule applies.
                                            if (dataToImport.ToString().Trim().ToLower() == "true")
                                                contractor.IsActive = true;
                                            else
                                                contractor.IsActive = false;
                                        }
                                        else if (importField.DatabaseField == "Notice")
                                        {
                                            // The note is only remembered here. It is written
                                            // after Update, keyed by the contractor's id as it
                                            // stands after the save.
                                            contractorNote = dataToImport.ToString();
                                        }

                                        else if (importField.DatabaseField.StartsWith("CF_"))
                                        {
                                            // A CF_ key maps back to its definition by comparing
                                            // "CF_" + Symbol. A key with no editable definition is
                                            // skipped silently.
                                            var customField = userCustomFieldsDefinitions.FirstOrDefault(cfd => "CF_" + cfd.Symbol == importField.DatabaseField);
                                            if (customField != null)
                                            {
                                                // Setting any custom field needs the right
                                                // identified by this GUID string. Without it, the
                                                // field is skipped with a warning and the row still
                                                // saves. After the first call, the answer comes from
                                                // the cache.
                                                if (!VerifyAccess("451423f1-aa7e-4d32-b58c-2541cfbd187c"))
                                                {
                                                    contractorWarnings.Add($"Zaimportowano kontrahenta o kodzie {contractor.Shortcut.Value} z pominięciem pola własnego {customField.VisibleName}. Brak prawa \"Zmiana wartości wymiarów kontrahentów\".");
                                                }
                                                else
                                                {
                                                    // A field tied to a dictionary kind is set by
                                                    // element name. The kind's elements are fetched for
                                                    // each such cell and matched ignoring case and
                                                    // surrounding spaces, and DisplayValue gets the
                                                    // element's own name. No match leaves the field
                                                    // unset and adds a warning.
                                                    var kindGuid = customField.ElementKindGuid ?? Guid.Empty;
                                                    if (kindGuid != Guid.Empty)
                                                    {
                                                        bool exist = false;
                                                        var cf = contractor.GetDictionaryCustomField<int>(customField.VisibleName);
                                                        foreach (var record in cmnDictionaryRepository.Get(kindGuid).Elements.ToList())
                                                        {
                                                            if (record.Name.Trim().ToLower() == dataToImport.ToString().Trim().ToLower())
                                                            {
                                                                cf.DisplayValue = record.Name;
                                                                exist = true;
                                                                break;
                                                            }
                                                        }
                                                        if (!exist)
                                                        {
                                                            contractorWarnings.Add(
                                                                $"Zaimportowano kontrahenta o kodzie {contractor.Shortcut.Value} z pominięciem pola własnego {customField.VisibleName}. Brak elementu słownika.");
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Plain custom fields are parsed by their declared
                                                        // type with the matching TryParse under the current
                                                        // culture. A failed parse keeps the field and adds a
                                                        // warning. Types not listed fall through to the
                                                        // string branch at the end.
                                                        if (customField.Type == typeof(decimal))
                                                        {
                                                            if (decimal.TryParse(dataToImport.ToString(), out decimal result))
                                                            {
                                                                contractor.GetCustomField<decimal>(customField.VisibleName).Value = result;
                                                            }
                                                            else
                                                            {
                                                                contractorWarnings.Add($"Zaimportowano kontrahenta o kodzie {contractor.Shortcut.Value} z pominięciem pola własnego {customField.VisibleName}, którego wartość ma zły typ.");
                                                            }
                                                        }
                                                        else if (customField.Type == typeof(double))
                                                        {
                                                            if (double.TryParse(dataToImport.ToString(), out double result))
                                                            {
                                                                contractor.GetCustomField<double>(customField.VisibleName).Value = result;
                                                            }
                                                            else
                                                            {
                                                                contractorWarnings.Add($"Zaimportowano kontrahenta o kodzie {contractor.Shortcut.Value} z pominięciem pola własnego {customField.VisibleName}, którego wartość ma zły typ.");
                                                            }
                                                        }
                                                        else if (customField.Type == typeof(short))
                                                        {
                                                            if (short.TryParse(dataToImport.ToString(), out short result))
                                                            {
                                                                contractor.GetCustomField<short>(customField.VisibleName).Value = result;
                                                            }
                                                            else
                                                            {
                                                                contractorWarnings.Add($"Zaimportowano kontrahenta o kodzie {contractor.Shortcut.Value} z pominięciem pola własnego {customField.VisibleName}, którego wartość ma zły typ.");
                                                            }
                                                        }
                                                        else if (customField.Type == typeof(int))
                                                        {
                                                            if (int.TryParse(dataToImport.ToString(), out int result))
                                                            {
                                                                contractor.GetCustomField<int>(customField.VisibleName).Value = result;
                                                            }
                                                            else
                                                            {
                                                                contractorWarnings.Add($"Zaimportowano kontrahenta o kodzie {contractor.Shortcut.Value} z pominięciem pola własnego {customField.VisibleName}, którego wartość ma zły typ.");
                                                            }
                                                        }
                                                        else if (customField.Type == typeof(long))
                                                        {
                                                            if (long.TryParse(dataToImport.ToString(), out long result))
                                                            {
                                                                contractor.GetCustomField<long>(customField.VisibleName).Value = result;
                                                            }
                                                            else
                                                            {
                                                                contractorWarnings.Add($"Zaimportowano kontrahenta o kodzie {contractor.Shortcut.Value} z pominięciem pola własnego {customField.VisibleName}, którego wartość ma zły typ.");
                                                            }
                                                        }
                                                        else if (customField.Type == typeof(DateTime))
                                                        {
                                                            // Dates before 1753-01-01, the lowest value of the
                                                            // SQL Server datetime type, are refused with their
                                                            // own warning even though they parse.
                                                            DateTime from1753 = new DateTime(1753, 1, 1);
                                                            if (DateTime.TryParse(dataToImport.ToString(), out DateTime result))
                                                            {
                                                                if (result >= from1753)
                                                                {
                                                                    contractor.GetCustomField<DateTime>(customField.VisibleName).Value = result;
                                                                }
                                                                else
                                                                {
                                                                    contractorWarnings.Add($"Zaimportowano kontrahenta o kodzie {contractor.Shortcut.Value} z pominięciem pola własnego {customField.VisibleName}, którego wartość przekracza minimalną dopuszczalną datę '1753-01-01'.");
                                                                }
                                                            }
                                                            else
                                                            {
                                                                contractorWarnings.Add($"Zaimportowano kontrahenta o kodzie {contractor.Shortcut.Value} z pominięciem pola własnego {customField.VisibleName}, którego wartość ma zły typ.");
                                                            }
                                                        }
                                                        else if (customField.Type == typeof(bool))
                                                        {
                                                            if (bool.TryParse(dataToImport.ToString(), out bool result))
                                                            {
                                                                contractor.GetCustomField<bool>(customField.VisibleName).Value = result;
                                                            }
                                                            else
                                                            {
                                                                contractorWarnings.Add($"Zaimportowano kontrahenta o kodzie {contractor.Shortcut.Value} z pominięciem pola własnego {customField.VisibleName}, którego wartość ma zły typ.");
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // String fields take the cell text. The exception is
                                                            // a cell read as DateTime, which is rewritten as a
                                                            // short date in the current culture, dropping the
                                                            // time of day that ToString would show.
                                                            var type = dataToImport.GetType();
                                                            var text = dataToImport.ToString();
                                                            var textField = contractor.GetCustomField<string>(customField.VisibleName);
                                                            if (type == typeof(DateTime))
                                                                if (DateTime.TryParse(dataToImport.ToString(), out DateTime result))
                                                                    text = result.ToShortDateString();
                                                            textField.Value = text;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                var contractorSavedSuccessfuly = true;
                                // A row is saved only if its country was accepted. On success the
                                // note is stored, and the counter and progress advance. On
                                // failure, each message returned by Update becomes a line of a
                                // single error entry for that code.
                                if (!incorrectCountry)
                                {
                                    var result = contractor.Update(ownTransaction: true);
                                    if (!result.IsError)
                                    {
                                        if (!string.IsNullOrEmpty(contractorNote))
                                        {
                                            contractorsNotesRepo.SaveElementNote(contractor.Id.Value, contractorNote);
                                        }
                                        recordImported++;
                                        opProgress.SetProgress();
                                    }
                                    else
                                    {
                                        var importError = $"Nie zaimportowano kontrahenta o kodzie {contractor.Shortcut.Value}\n";
                                        foreach (var error in result.Messages)
                                        {
                                            importError += $"- {error}\n";
                                        }
                                        saveErrors.Add(importError);
                                        contractorSavedSuccessfuly = false;
                                    }
                                }
                                else
                                {
                                    var importError = $"Nie zaimportowano kontrahenta o kodzie {contractor.Shortcut.Value}\n";
                                    importError += $"-  Nieprawidłowy kraj kontrahenta";
                                    saveErrors.Add(importError);
                                    contractorSavedSuccessfuly = false;
                                }
                                // Warnings of a failed row are dropped; its error entry stands for
                                // the whole row.
                                if (contractorSavedSuccessfuly)
                                {
                                    foreach (var warning in contractorWarnings)
                                    {
                                        saveWarnings.Add(warning);
                                    }
                                }
                            }

                        }
                    }
                }
            }

            // The summary appears only when a mapping existed and the user confirmed it. Confirmed
            // with no mapped field, a message box appears instead. When userConfirmMapping is
            // false, nothing is shown.
            if (importMappingWindow.MappingExists() && importMappingWindow.userConfirmMapping)
            {
                opProgress.CloseOnIdle("Zakończono import kontrahentów");
                showSummaryWindow("Zaimportowano", saveErrors, recordImported, saveWarnings);
            }
            else if (importMappingWindow.userConfirmMapping)
            {
                MessageBox.Show("Nie zmapowano pól. Import kontrahentów się nie wykonał.", "Odwzorowanie importowanych pól", MessageBoxButton.OK,
                   MessageBoxImage.Error);
            }
            return MessageResult.OK;


        }

        /// <summary>
        /// Builds one message list: a summary line first, then each error, then each warning, all
        /// under the Contractor root path and shown sorted by severity. Without a registered
        /// IValidationInfoUIService, nothing is shown at all.
        /// </summary>
        void showSummaryWindow(string operationName, List<string> errors, int count, List<string> warnings = null)
        {
            List<DataFieldMessage> messages = new List<DataFieldMessage>();

            string operationSummary = null;
            // A count of 1 takes the singular "kontrahenta". Any other count, including 0, takes
            // the plural "kontrahentów".
            if (count == 1)
            {
                operationSummary = $"{operationName} '{count.ToString()}' kontrahenta.";
            }
            else
            {
                operationSummary = $"{operationName} '{count.ToString()}' kontrahentów.";
            }

            var summaryMessage = new DataFieldMessage
            {
                Message = operationSummary,
                Severity = MessageSeverity.Information,
                XPath = XPathExtensions.JoinWithRoot("Contractor")
            };

            messages.Add(summaryMessage);

            if (errors.Count > 0)
            {
                foreach (var error in errors)
                {
                    var errorMessage = new DataFieldMessage
                    {
                        Message = error,
                        Severity = MessageSeverity.Error,
                        XPath = XPathExtensions.JoinWithRoot("Contractor"),
                    };
                    messages.Add(errorMessage);
                }
            }

            if (warnings != null && warnings.Count > 0)
            {
                foreach (var warning in warnings)
                {
                    var warningMessage = new DataFieldMessage
                    {
                        Message = warning,
                        Severity = MessageSeverity.Warning,
                        XPath = XPathExtensions.JoinWithRoot("Contractor"),
                    };
                    messages.Add(warningMessage);
                }
            }

            if (CommonRegistration.ThreadSafeIsRegistered<IValidationInfoUIService>(container))
            {
                container.Resolve<IValidationInfoUIService>().Show(messages, null, null, sortOrder: MessagesSortOrder.BySeverity);
            }
        }

        /// <summary>
        /// Eksportuje dane kontrahenta do formatu excela (xlsx)
        /// </summary>
        /// <param name="grid">tabela w widoku kontrahenta</param>
        private void ExportContractorToExcel(CardIndexGridControl grid)
        {
            // An empty path from the save dialog helper ends the export before anything is read,
            // with no progress shown.
            string filePath = ExportDataHelper.GetSavePath(showMessage.Value);
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            IOperationProgressService opProgress = container.Resolve<IOperationProgressService>();
            var contractorsNotesRepository = container.Resolve<IContractorsNotesRepository>();

            using (new WaitCursor())
            {
                try
                {
                    // Exports only the selected rows. Nothing selected throws
                    // InvalidDataException, which the catch below turns into the failure message.
                    var selectedIds = grid.GetSelectedRowsIterator();
                    if (selectedIds == null || selectedIds.Count() == 0)
                    {
                        throw new InvalidDataException("Brak danych do eksportu");
                    }

                    DataTable dt = new DataTable();
                    dt.Clear();

                    opProgress.IsOperationInProgress = true;
                    opProgress.Text = $"Trwa eksport {selectedIds.Count()} kontrahentów ... ";
                    opProgress.Minimum = 0;
                    opProgress.Maximum = selectedIds.Count();

                    var errorList = new List<string>();
                    var recordsExported = 0;

                    var catalogsPaths = new Dictionary<int, string>();

                    // Column captions and their order match the fixed entries of
                    // CreateCardFieldsList, so an exported file maps back by caption on import.
                    // Boolean columns are typed bool. The percent and the limit amount are written
                    // as text with two decimals, e.g. 5 becomes "5.00" or "5,00" depending on the
                    // current culture.
                    dt.Columns.Add("Nazwa", typeof(string));
                    dt.Columns.Add("Kod", typeof(string));
                    dt.Columns.Add("Podmiot", typeof(string));
                    dt.Columns.Add("NIP", typeof(string));
                    dt.Columns.Add("REGON", typeof(string));
                    dt.Columns.Add("PESEL", typeof(string));
                    dt.Columns.Add("Zarejestrowany w VIES", typeof(bool));
                    dt.Columns.Add("Podatnik VAT czynny", typeof(bool));
                    dt.Columns.Add("Jednostka powiązana", typeof(bool));
                    dt.Columns.Add("Kod pocztowy", typeof(string));
                    dt.Columns.Add("Miejscowość", typeof(string));
                    dt.Columns.Add("Ulica", typeof(string));
                    dt.Columns.Add("Nr budynku", typeof(string));
                    dt.Columns.Add("Nr lokalu", typeof(string));
                    dt.Columns.Add("Województwo", typeof(string));
                    dt.Columns.Add("Kraj", typeof(string));
                    dt.Columns.Add("Imię", typeof(string));
                    dt.Columns.Add("Nazwisko", typeof(string));
                    dt.Columns.Add("Telefon 1", typeof(string));
                    dt.Columns.Add("Telefon 2", typeof(string));
                    dt.Columns.Add("Fax", typeof(string));
                    dt.Columns.Add("Email", typeof(string));
                    dt.Columns.Add("Rejestr płatności", typeof(string));
                    dt.Columns.Add("Forma płatności", typeof(string));
                    dt.Columns.Add("% Rabatu", typeof(string));
                    dt.Columns.Add("Limit kredytu", typeof(bool));
                    dt.Columns.Add("Waluta limitu kredytu", typeof(string));
                    dt.Columns.Add("Kwota limitu", typeof(string));
                    dt.Columns.Add("Negocjacja cen", typeof(bool));
                    dt.Columns.Add("Katalog", typeof(string));
                    dt.Columns.Add("Rodzaj", typeof(string));
                    dt.Columns.Add("Znacznik", typeof(string));
                    dt.Columns.Add("Aktywność", typeof(bool));
                    dt.Columns.Add("Notatka", typeof(string));

                    var dtoFactory = container.Resolve<IMetadataDTOFactory>();
                    // One DTO is created and re-read for every selected id. Its custom field
                    // definitions, minus read-only ones, become extra columns.
                    var contractor = dtoFactory.Empty<Sage.PL.Common.Business.Interfaces.Metadata.DTO.Contractor>();
                    List<CustomFieldDefinitionWrapper> customFieldDefinitions = contractor.GetCustomFieldsDefinitions().Where(d => !d.IsReadOnly).Select(cfd => new CustomFieldDefinitionWrapper()
                    {
                        Id = cfd.Id,
                        VisibleName = cfd.VisibleName,
                        Symbol = cfd.Symbol,
                        Type = cfd.Type,
                        ElementKindGuid = cfd.ElementKindGuid,
                        DisplayName = cfd.VisibleName
                    }).ToList();

                    // Appends "_" + Symbol to a field's display name when another field with a
                    // different Id has that VisibleName. Example: two fields both named "Region",
                    // with symbols R1 and R2, become "Region_R1" and "Region_R2", because each
                    // comparison uses the other field's unchanged VisibleName.
                    void AssignDistinctDisplayNames()
                    {
                        foreach (var customFieldDefinition in customFieldDefinitions)
                        {
                            if (customFieldDefinitions.Any(cfd => cfd.VisibleName == customFieldDefinition.DisplayName && cfd.Id != customFieldDefinition.Id))
                            {
                                customFieldDefinition.DisplayName += "_" + customFieldDefinition.Symbol;
                            }
                        }
                    }

                    AssignDistinctDisplayNames();

                    foreach (CustomFieldDefinitionWrapper cfd in customFieldDefinitions)
                    {
                        try
                        {
                            // Bool custom fields get a bool column; all others get text. If "CF_"
                            // plus the display name still collides with an existing column, the
                            // export stops with a message asking to rename the field, after first
                            // clearing the progress flag.
                            if (cfd.Type == typeof(bool))
                            {
                                dt.Columns.Add("CF_" + cfd.DisplayName, typeof(bool));
                            }
                            else
                            {
                                dt.Columns.Add("CF_" + cfd.DisplayName, typeof(string));
                            }
                        }
                        catch (DuplicateNameException dnex)
                        {
                            Trace.WriteLine(dnex.Message);
                            opProgress.IsOperationInProgress = false;
                            showMessage.Value.ShowError("Eksport danych do Excela nie powiódł się.\n" +
                                "W kartotece znajduje się już pole o nazwie '" + cfd.VisibleName + "'.\n" +
                                "Zmień nazwę pola własnego.");
                            return;
                        }
                    }

                    // Each id is read into the shared DTO. Any exception for one id is logged and
                    // recorded in errorList, that row is left out, and the loop goes on.
                    foreach (var id in selectedIds)
                    {
                        DataRow dataRow = dt.NewRow();

                        try
                        {
                            if (contractor.Read(id).IsError)
                            {
                                throw new Exception($"Błąd odczytu kontrahenta o identyfikatorze {id}.");
                            }
                            dataRow["Nazwa"] = contractor.Name.Value;
                            dataRow["Kod"] = contractor.Shortcut.Value;
                            dataRow["Podmiot"] = contractor.Subject.Value;
                            dataRow["NIP"] = contractor.Nip.Value;
                            dataRow["REGON"] = contractor.Regon.Value;
                            dataRow["PESEL"] = contractor.Pesel.Value;
                            dataRow["Zarejestrowany w VIES"] = contractor.Vies.Value;
                            dataRow["Podatnik VAT czynny"] = contractor.VatPayerActive.Value;
                            dataRow["Jednostka powiązana"] = contractor.LinkedUnit.Value;
                            dataRow["Kod pocztowy"] = contractor.MainAddress.PostalCode.Value;
                            dataRow["Miejscowość"] = contractor.MainAddress.Place.Value;
                            dataRow["Ulica"] = contractor.MainAddress.Street.Value;
                            dataRow["Nr budynku"] = contractor.MainAddress.HouseNo.Value;
                            dataRow["Nr lokalu"] = contractor.MainAddress.ApartmentNo.Value;
                            dataRow["Województwo"] = contractor.MainAddress.Province.Value;
                            dataRow["Kraj"] = contractor.MainAddress.Country.DisplayValue;
                            dataRow["Imię"] = contractor.ContactPerson.FirstName.Value;
                            dataRow["Nazwisko"] = contractor.ContactPerson.SurName.Value;
                            dataRow["Telefon 1"] = contractor.ContactPerson.Telephone1.Value;
                            dataRow["Telefon 2"] = contractor.ContactPerson.Telephone2.Value;
                            dataRow["Fax"] = contractor.ContactPerson.Fax.Value;
                            dataRow["Email"] = contractor.ContactPerson.Email.Value;
                            dataRow["Rejestr płatności"] = contractor.PayRegistryId.DisplayValue;
                            dataRow["Forma płatności"] = contractor.PaymentFormId.DisplayValue;
                            dataRow["% Rabatu"] = string.Format("{0:0.00}", contractor.DiscountPercent.Value);
                            dataRow["Limit kredytu"] = contractor.IsLimitActive.Value;
                            dataRow["Waluta limitu kredytu"] = contractor.LimitCurrency.Value;
                            dataRow["Kwota limitu"] = string.Format("{0:0.00}", contractor.LimitValue.Value);
                            dataRow["Negocjacja cen"] = contractor.PriceNegotiation.Value;
                            // Catalog paths are looked up once per catalog id and reused for the
                            // rest of the run.
                            if (!catalogsPaths.ContainsKey(contractor.CatalogId.Value))
                                catalogsPaths[contractor.CatalogId.Value] = getContractorCatalogPath(contractor.CatalogId.Value);
                            dataRow["Katalog"] = catalogsPaths[contractor.CatalogId.Value];
                            dataRow["Rodzaj"] = contractor.ContractorKindId.DisplayValue;
                            // The marker is written only when the element's Shortcut property,
                            // read by reflection, parses to a non-zero int. A null marker or a
                            // non-numeric shortcut makes int.Parse throw, which sends the row to
                            // errorList.
                            var marker = contractor.MarkerId.GetByValue(contractor.MarkerId.Value);
                            var markerShortcut = int.Parse(marker?.GetType().GetProperty("Shortcut")?.GetValue(marker)?.ToString());
                            if (markerShortcut != 0)
                            {
                                dataRow["Znacznik"] = contractor.MarkerId.DisplayValue;
                            }
                            dataRow["Aktywność"] = contractor.IsActive;
                            dataRow["Notatka"] = contractorsNotesRepository.GetElementNote(id);

                            foreach (CustomFieldDefinitionWrapper cfd in customFieldDefinitions)
                            {
                                // Custom values are fetched by symbol, and nulls leave the cell
                                // empty. DateTime values are formatted dd/MM/yyyy, where the slash
                                // becomes the current culture's date separator.
                                var customFieldValue = contractor.GetCustomFieldValueBySymbol(cfd.Symbol, true);
                                if (customFieldValue != null)
                                {
                                    if (customFieldValue is DateTime)
                                    {
                                        customFieldValue = ((DateTime)customFieldValue).ToString("dd/MM/yyyy");
                                    }
                                    dataRow["CF_" + cfd.DisplayName] = customFieldValue;
                                }
                            }

                            dt.Rows.Add(dataRow);

                            recordsExported++;
                            opProgress.SetProgress();
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine(ex.Message);
                            errorList.Add($"Nie udał się odczyt kontrahenta o id {id}");
                        }
                    }

                    // The table goes into the first sheet of a new workbook, starting at the
                    // top-left cell, with a 150-pixel default column width. It is then saved as
                    // xlsx at the chosen path.
                    DevExpress.Spreadsheet.Workbook workbook = new DevExpress.Spreadsheet.Workbook();
                    DevExpress.Spreadsheet.Worksheet worksheet = workbook.Worksheets[0];
                    worksheet.DefaultColumnWidthInPixels = 150;
                    DevExpress.Spreadsheet.WorksheetExtensions.Import(worksheet, dt, true, 0, 0);
                    workbook.SaveDocument(filePath, DevExpress.Spreadsheet.DocumentFormat.Xlsx);

                    // The summary comes before the zero check. When no row was exported, the file
                    // is already saved, and the empty exception makes the catch report failure
                    // with no extra detail.
                    showSummaryWindow("Wyeksportowano", errorList, recordsExported);
                    if (recordsExported == 0)
                    {
                        throw new Exception("");
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.Message);
                    opProgress.IsOperationInProgress = false;
                    showMessage.Value.ShowError("Eksport danych do Excela nie powiódł się.\n" + ex.Message);
                    return;
                }
                finally
                {
                    // Runs after success and after every failure path, including the early return
                    // for a duplicate column name.
                    MemoryCleanupHelper.Collect();
                }
            }

            // Reached only on success. The user may then open the file, whose path is handed to
            // Process.Start.
            opProgress.CloseOnIdle("Zakończono eksport kontrahentów");

            if (showMessage.Value.ShowQuestion("Zakończono eksport danych do Excela.\nCzy chcesz otworzyć plik?") == MessageResult.Yes)
            {
                Process.Start(filePath);
            }
        }

        /// <summary>
        /// Returns the directory path stored for a catalog id, or a lone backslash when the id has
        /// no row. The importer treats that backslash as "keep the current catalog".
        /// </summary>
        private string getContractorCatalogPath(int catalogId)
        {
            object result;
            using (var connection = new SqlConnection(ConnectionStringSupplier.SAConnectionString))
            {
                connection.Open();
                SqlCommand sqlComm = new SqlCommand("SELECT path FROM HM.Directories WHERE id = @catalogId", connection);
                sqlComm.Parameters.AddWithValue("@catalogId", catalogId);
                result = sqlComm.ExecuteScalar();
            }

            if (result == null)
            {
                return "\\";
            }
            return result.ToString();
        }


        #endregion

        /// <summary>
        /// Holds the change marker string that PostInitialize passes to RegisterQuickTagChooser in
        /// the HMF application; the string is used exactly as written.
        /// </summary>
        public static class HMF_FileOperations
        {
            public const string ChangeMarker = "{'Symfonia':'2328','SymfoniaERP':'HMF2328'}";
        }
    }
}
