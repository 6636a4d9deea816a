/*
 * Prism module that plugs a contact-persons card index into the application shell. RegisterTypes
 * puts the queryable source, the card-index navigators and a sidebar filter plugin into the Unity
 * container. OnInitialized subscribes to login events, registers the toolbar command plugins and
 * their routed handlers, adds a navigation item, a File menu entry and a form-open handler. One
 * flag, _canNavigateToContacts, is set at logon from the subclass's module permission check and
 * cleared at logoff, and it gates the navigation item, the menu command and form opening. Record
 * commands either open the contact form through the card-index forms navigator or run SQL for each
 * selected id.
 */
using Prism.Ioc;
using Prism.Modularity;
using Sage.PL.Subjects.ApplicationLayer.ContactPersons.Commands;
using Sage.PL.Subjects.Interfaces.ContactPersons.DTO;
using Sage.PL.Subjects.ViewLayer.ContactPersons.Views;
using Sage.PL.Common.Application;
using Sage.PL.Common.Application.ViewModels.SideBars;
using Sage.PL.Common.Controls;
using Sage.PL.Common.Controls.Commands;
using Sage.PL.Common.Controls.Helpers;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Interfaces.CardIndex;
using Sage.PL.Common.Interfaces.UserSettings;
using Sage.PL.Common.Module.Helpers;
using Sage.PL.Forte.Subjects.DAL;
using Sage.PL.Forte.Subjects.DAL.Sources;
using Sage.PL.Navigation.Interfaces;
using Lorvomex.Common;
using Lorvomex.Common.DAL;
using Lorvomex.Common.PrismLayer;
using Lorvomex.Common.Subjects;
using Lorvomex.Common.Subjects.Contractors;
using Lorvomex.Common.Subjects.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DialogResult = System.Windows.Forms.DialogResult;
using Missing = System.Reflection.Missing;
using FileInfo = System.IO.FileInfo;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using Screen = System.Windows.Forms.Screen;
using Application = System.Windows.Application;
using Sage.PL.App.Interfaces;
using Sage.PL.App.Interfaces.DTO;
using Sage.PL.Subjects.Interfaces;
using Unity;
using Unity.Lifetime;

namespace Sage.PL.Forte.Subjects.Module
{
    /// <summary>
    /// Subclasses supply the navigation group name and both permission checks; everything else is
    /// wired here.
    /// </summary>
    public abstract class ContactPersonsModule : IModule
    {
        #region Zmienne
        /// <summary>
        /// The container passed to the constructor; RegisterTypes and the command registrations
        /// write to it instead of the Prism registry argument.
        /// </summary>
        protected readonly IUnityContainer _container;
        /// <summary>
        /// Each Lazy service is resolved on its first .Value access, which happens in OnInitialized
        /// or later, not in the constructor.
        /// </summary>
        protected readonly Lazy<IShellNavigator> _shellNavigator;
        protected readonly Lazy<IAppNavigator> _appNavigator;
        protected readonly Lazy<Sage.PL.Users.Interfaces.Services.ILoginService> _loginService;
        protected readonly Lazy<ICardIndexFormsNavigator> _cardIndexFormsNavigator;
        protected readonly Lazy<IShowMessage> _showMessage;
        protected readonly Lazy<ICardIndexLastViewedItemsRepository> _lastViewedItemsRepository;
        /// <summary>
        /// Created in RegisterFileControls; the logon handler calls RaiseCanExecuteChanged on it,
        /// so logon handling needs OnInitialized to have run first.
        /// </summary>
        private RelayCommand2 _navigateToContactsCommand;
        /// <summary>
        /// Single source of truth for access to the contact list: read by CanNavigateToContacts, by
        /// the navigation item's visibility lambda and by CardIndexOpenFormExecuted.
        /// </summary>
        private bool _canNavigateToContacts;
        /// <summary>
        /// Shown only after a logon that passes HasModulePermission, and collapsed again on logoff.
        /// </summary>
        private MenuItem _contactsMenuItem;

        #endregion

        /// <summary>
        /// Used as the group argument when the navigation item is added in InitializeNavigation.
        /// </summary>
        protected abstract string GetContactManagerGroupName();

        /// <summary>
        /// Evaluated once for each handled logon; its result becomes _canNavigateToContacts.
        /// </summary>
        protected abstract bool HasModulePermission();

        /// <summary>
        /// Receives the permission descriptor strings passed by the anonymise and export handlers;
        /// a false result stops either handler before any work is done.
        /// </summary>
        protected abstract bool HasPermission(string permission);

        #region Konstruktor
        /// <summary>
        /// Only stores the dependencies; no lazy service is resolved here.
        /// </summary>
        public ContactPersonsModule(
            IUnityContainer container,
            Lazy<IShellNavigator> shellNavigator,
            Lazy<IAppNavigator> appNavigator,
            Lazy<Sage.PL.Users.Interfaces.Services.ILoginService> loginService,
            Lazy<ICardIndexFormsNavigator> cardIndexFormsNavigator,
            Lazy<IShowMessage> showMessage,
            Lazy<ICardIndexLastViewedItemsRepository> lastViewedItemsRepository)
        {
            _container = container;
            _shellNavigator = shellNavigator;
            _appNavigator = appNavigator;
            _loginService = loginService;
            _cardIndexFormsNavigator = cardIndexFormsNavigator;
            _showMessage = showMessage;
            _lastViewedItemsRepository = lastViewedItemsRepository;
        }
        #endregion

        #region IModule members
        /// <summary>
        /// Login events are subscribed before the menu item and command exist, but all these calls
        /// run in one synchronous pass. RegisterFileControls creates the objects the logon handler
        /// uses.
        /// </summary>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            _loginService.Value.UserLoggedOn += LoginService_UserLoggedOn;
            _loginService.Value.UserLoggedOff += LoginService_UserLoggedOff;
            RegisterCardIndexCommands();
            InitializeNavigation();
            RegisterFileControls();
            // Registered with priority 90; the handler's result is passed back unchanged so the
            // navigator can tell whether this module took the request.
            _cardIndexFormsNavigator.Value.RegisterHandler((o) => CardIndexOpenFormExecuted(o), 90);
        }

        /// <summary>
        /// Registers directly on _container; the containerRegistry argument is not used.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            CommonRegistration.RegisterTypeWithOurPolicy<ICardIndexQueryableSource<ContactPersonCardIndexDTO>, ContactPersonsCardIndexQueryableSource>(_container);

            // Container-controlled lifetime makes this navigator registration resolve to one
            // shared instance.
            CommonRegistration.RegisterTypeWithOurPolicy<ICardIndexNavigator<ContactPersonsCardIndexView>, CardIndexNavigator<ContactPersonsCardIndexView>>(_container, new ContainerControlledLifetimeManager());
            // Named registration under "Kontakty", the same key used for the menu header, the view
            // title and the form-open match.
            CommonRegistration.RegisterTypeWithOurPolicy<ICardIndexNavigator, CardIndexNavigator<ContactPersonsCardIndexView>>(_container, "Kontakty", new ContainerControlledLifetimeManager());
            // A named registration, so this plugin can sit beside other ICardIndexPlugin
            // registrations for the same DTO.
            _container.RegisterType<ICardIndexPlugin<ContactPersonCardIndexDTO>, SideBarFiltersViewModel<ContactPersonCardIndexDTO>>("SideBarFiltersViewModel");
        }
        #endregion

        #region Service events
        /// <summary>
        /// Logons seen while FDatabase.Processing is set or on a background thread are ignored
        /// entirely, so the flag, the menu item and the event subscription keep their previous
        /// state.
        /// </summary>
        private void LoginService_UserLoggedOn(object sender, EventArgs e)
        {
            if (FDatabase.Processing || Thread.CurrentThread.IsBackground)
                return;

            _canNavigateToContacts = HasModulePermission();
            // Tells bound controls to re-query CanNavigateToContacts now that the flag may have
            // changed.
            _navigateToContactsCommand.RaiseCanExecuteChanged();
            if (_canNavigateToContacts)
            {
                // Runs on every permitted logon, so overrides are called once per such logon, not
                // once per module.
                RegisterEmbeddedControls();
                _contactsMenuItem.Visibility = Visibility.Visible;
            }
            // Subscribed on every handled logon, whether or not permission was granted; logoff
            // removes the same handler.
            FContractors.ContractorChanging += FContractors_ContractorChanging;
        }

        /// <summary>
        /// Uses the same guard as logon, so a logoff on a background thread leaves the module
        /// enabled.
        /// </summary>
        private void LoginService_UserLoggedOff(object sender, EventArgs e)
        {
            if (FDatabase.Processing || Thread.CurrentThread.IsBackground)
                return;

            _canNavigateToContacts = false;
            _contactsMenuItem.Visibility = Visibility.Collapsed;
            FContractors.ContractorChanging -= FContractors_ContractorChanging;
        }

        private void FContractors_ContractorChanging(object sender, CancelContractorChangingEventArgs e)
        {
        }
        #endregion

        #region Operacje
        /// <summary>
        /// The command reads the flag through CanNavigateToContacts. The item starts collapsed, so
        /// the menu shows nothing until a permitted logon.
        /// </summary>
        private void RegisterFileControls()
        {
            _navigateToContactsCommand = new RelayCommand2(NavigateToContacts, CanNavigateToContacts);
            _contactsMenuItem = new MenuItem
            {
                Header = "Kontakty",
                Command = _navigateToContactsCommand,
                Visibility = Visibility.Collapsed
            };

            // File
            _shellNavigator.Value.AddMenuItem("MenuFile", _contactsMenuItem);

        }

        private void InitializeNavigation()
        {
            // The execute and can-execute delegates are shared with the menu command. The
            // visibility lambda reads the flag live, so the item follows logon and logoff without
            // being re-added.
            _shellNavigator.Value.AddNavigationItem("ContactManager_Contacts2025", GetContactManagerGroupName(), "Kontakty", NavigateToContacts, CanNavigateToContacts, () => _canNavigateToContacts, 10);
        }

        private bool CanNavigateToContacts()
        {
            return _canNavigateToContacts;
        }

        /// <summary>
        /// The view is passed as a factory, so the container builds it only when the navigator
        /// calls it. The last-frame setting is read from a freshly resolved IUserSettingsService on
        /// every call.
        /// </summary>
        private void NavigateToContacts()
        {
            _appNavigator.Value.ShowViewAsync(
                 () => _container.Resolve<ContactPersonsCardIndexView>(),
                 new OpenViewParams
                 {
                     OpenFullScreen = true,
                     ViewType = typeof(ContactPersonsCardIndexView).ToString(),
                     Title = "Kontakty",
                     ShowProgressControl = true,
                     ProgressDelay = 0,
                     OpenUsingLastFrameParams = UserSettingsHelper.ShouldUseLastFrameParams(_container.Resolve<IUserSettingsService>())
                 });
        }

        /// <summary>
        /// Claims only the exact form name "Kontakty" while access is granted. For example,
        /// "Kontakt" or "Kontakty" after logoff both return false. The bool results convert
        /// implicitly to CardIndexViewOpenResult.
        /// </summary>
        private CardIndexViewOpenResult CardIndexOpenFormExecuted(OpenEditFormArgs args)
        {
            if (args.FormName == "Kontakty" && CanNavigateToContacts())
            {
                NavigateToContacts();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Two registrations per record action: a plugin (caption, icon name, routed command and
        /// two boolean delegates) for the card-index toolbar, and below, a shell binding of the
        /// same routed command to its execute and can-execute handlers. View opens on double-click
        /// or Enter, and Edit on Ctrl+Enter. Refresh uses the grid's own command and gets no
        /// handler here.
        /// </summary>
        protected virtual void RegisterCardIndexCommands()
        {
            _container.RegisterCommandPlugin<ContactPersonCardIndexDTO>("Przeglądaj", "",  ContactPersonUICommands.ViewContact, () => false, () => false, new MouseGesture(MouseAction.LeftDoubleClick), new KeyGesture(Key.Enter));
            _container.RegisterCommandPlugin<ContactPersonCardIndexDTO>("Nowy kontakt", "AddIcon2", ContactPersonUICommands.NewContact, () => true, () => true);
            _container.RegisterCommandPlugin<ContactPersonCardIndexDTO>("Edytuj", "", ContactPersonUICommands.EditContact, () => false, () => true, new KeyGesture(Key.Enter, ModifierKeys.Control));
            _container.RegisterCommandPlugin<ContactPersonCardIndexDTO>("Usuń", "DeleteIcon", ContactPersonUICommands.RemoveContacts, () => false, () => true);
            _container.RegisterCommandPluginSeparator<ContactPersonCardIndexDTO>("Separator1", "-", "", ContactPersonUICommands.Separator, () => false, () => true);
            _container.RegisterCommandPlugin<ContactPersonCardIndexDTO>("Zmień opiekuna", "ChangeUserIcon", ContactPersonUICommands.ChangeOwnerForContacts, () => true, () => false);
            _container.RegisterCommandPlugin<ContactPersonCardIndexDTO>("Zaplanuj czynność", "AddEventIcon", ContactPersonUICommands.AddActivityContact, () => true, () => false);
            _container.RegisterCommandPlugin<ContactPersonCardIndexDTO>("Eksportuj", "ExportIcon", ContactPersonUICommands.ExportContacts, () => true, () => true);
            _container.RegisterCommandPlugin<ContactPersonCardIndexDTO>("Importuj", "ImportIcon", ContactPersonUICommands.ImportContacts, () => true, () => false);
            _container.RegisterCommandPlugin<ContactPersonCardIndexDTO>("Odśwież", "RefreshIcon", CardIndexGridControlCommands.Refresh, () => true, () => false);
            _container.RegisterCommandPluginSeparator<ContactPersonCardIndexDTO>("Separator2", "-", "", ContactPersonUICommands.Separator, () => false, () => true);
            _container.RegisterCommandPlugin<ContactPersonCardIndexDTO>("Anonimizacja", "", ContactPersonUICommands.MakeContactAnonymous, () => false, () => true);
            _shellNavigator.Value.RegisterCommand(ContactPersonUICommands.ViewContact, ViewContactExecuted, CanExecuteViewContact);
            _shellNavigator.Value.RegisterCommand(ContactPersonUICommands.NewContact, NewContactExecuted, CanExecuteNewContact);
            _shellNavigator.Value.RegisterCommand(ContactPersonUICommands.RemoveContacts, RemoveContactExecuted, CanExecuteRemoveContact);
            _shellNavigator.Value.RegisterCommand(ContactPersonUICommands.ChangeOwnerForContacts, ChangeOwnerForContactsExecuted, CanExecuteChangeOwnerForContacts);
            _shellNavigator.Value.RegisterCommand(ContactPersonUICommands.EditContact, EditContactExecuted, CanExecuteEditContact);
            _shellNavigator.Value.RegisterCommand(ContactPersonUICommands.MakeContactAnonymous, MakeContactAnonymousExecuted, CanExecuteMakeContactAnonymous);
            _shellNavigator.Value.RegisterCommand(ContactPersonUICommands.AddActivityContact, AddActivityContactExecuted, CanExecuteAddActivityContact);
            _shellNavigator.Value.RegisterCommand(ContactPersonUICommands.ExportContacts, ExportContactsExecuted, CanExecuteExportContacts);
            _shellNavigator.Value.RegisterCommand(ContactPersonUICommands.ImportContacts, ImportContactsExecuted, CanExecuteImportContacts);
        }

        /// <summary>
        /// Empty hook that subclasses override; called from the logon handler only when module
        /// permission is granted.
        /// </summary>
        protected virtual void RegisterEmbeddedControls()
        {
        }

        /// <summary>
        /// Caller-supplied named parameters are copied first, then "DataName" is added. The form
        /// name here is "Kontakt", distinct from the "Kontakty" key that CardIndexOpenFormExecuted
        /// answers to.
        /// </summary>
        private void OpenContactPersonForm(FormState formState, IEnumerable<object> openArgs, Dictionary<string, object> namedParams = null)
        {            
            var args = new OpenEditFormArgs("Kontakt", formState, openArgs);

            if (namedParams != null)
            {
                foreach (var key in namedParams.Keys)
                {
                    args.NamedParams.Add(key, namedParams[key]);
                }
            }

            args.NamedParams.Add("DataName", "ContactPerson");

            // The item id is recorded under "Kontakty" before the form is opened.
            _lastViewedItemsRepository.Value.SaveLastViewedItemsAsync("Kontakty", args.ItemId);
            _cardIndexFormsNavigator.Value.OpenForm(args);
        }

        #endregion

        #region View logic
        /// <summary>
        /// Enabled only when the parameter is a CardIndexCommandParam with a current item id above
        /// zero; a missing parameter or an id of 0 disables it.
        /// </summary>
        private void CanExecuteViewContact(object sender, CanExecuteRoutedEventArgs e)
        {
            var param = e.Parameter as CardIndexCommandParam;
            e.CanExecute = param != null && param.CurrentItemId > 0;
        }

        private void ViewContactExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var param = e.Parameter as CardIndexCommandParam;

            // Sources must be a List<object> at run time; the direct cast throws otherwise. A null
            // parameter does nothing.
            if (param != null)
                OpenContactPersonForm(FormState.Read, (List<object>)param.Sources);
        }

        private void CanExecuteNewContact(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Pre-fills the new form from the sidebar selection. With a kind of 3 selected and no
        /// catalog, namedParams holds only KindId=3. With no CardIndexCommandParam, openArgs is
        /// null and only DataName is passed.
        /// </summary>
        private void NewContactExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var namedParams = new Dictionary<string, object>();

            var args = e.Parameter as CardIndexCommandParam;

            if (args != null)
            {
                var kindId = CardIndexPluginsDataHelper.GetSelectedKindId(args);
                var catalogId = CardIndexPluginsDataHelper.GetSelectedCatalogId(args);

                if (kindId != null)
                {
                    namedParams.Add("KindId", kindId);
                }

                if (catalogId != null)
                {
                    namedParams.Add("CatalogId", catalogId);
                }
            }

            OpenContactPersonForm(FormState.New, (List<object>)args?.Sources, namedParams);
        }

        private void CanExecuteRemoveContact(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Runs one parameterised DELETE for each id in Sources; an empty Sources deletes nothing
        /// and a null parameter is ignored.
        /// </summary>
        private void RemoveContactExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var param = e.Parameter as CardIndexCommandParam;

            if (param != null)
                foreach (var id in param.Sources)
                    SqlQuery.Execute("DELETE FROM SSCommon.STContactPersons WHERE id = @id", "@id", id);
        }

        private void CanExecuteChangeOwnerForContacts(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void ChangeOwnerForContactsExecuted(object sender, ExecutedRoutedEventArgs e)
        {
        }

        private void CanExecuteEditContact(object sender, CanExecuteRoutedEventArgs e)
        {
            var param = e.Parameter as CardIndexCommandParam;
            e.CanExecute = param != null && param.CurrentItemId > 0;
        }

        private void EditContactExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var param = e.Parameter as CardIndexCommandParam;

            if (param != null)
                OpenContactPersonForm(FormState.Edit, (List<object>)param.Sources);
        }

        private void CanExecuteMakeContactAnonymous(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// The permission check runs before the parameter is read; on refusal a warning naming the
        /// current user's login is shown and nothing changes.
        /// </summary>
        private void MakeContactAnonymousExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (!HasPermission("{'Lorvomex':'1312','LorvomexERP':'ab85accf-79c2-4d58-9a8c-95efd1fc9eea'}"))
            {
                _showMessage.Value.ShowWarning("Użytkownik '" + _loginService.Value.CurrentUser.Login + "' nie ma prawa do anonimizacji danych.");
                return;
            }

            var param = e.Parameter as CardIndexCommandParam;

            // For each selected id, the four personal-data columns are set to NULL in place; the
            // row itself is kept.
            if (param != null)
                foreach (var id in param.Sources)
                    SqlQuery.Execute("UPDATE SSCommon.STContactPersons SET FirstName = NULL, SurName = NULL, Telephone = NULL, Email = NULL WHERE id = @id", "@id", id);
        }

        private void CanExecuteAddActivityContact(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void AddActivityContactExecuted(object sender, ExecutedRoutedEventArgs e)
        {
        }

        private void CanExecuteExportContacts(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Same permission pattern as anonymisation. The export itself is delegated to an IExport
        /// implementation taken from the command parameter, and the null-conditional call does
        /// nothing when none is provided.
        /// </summary>
        private void ExportContactsExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (!HasPermission("{'Lorvomex':'1030','LorvomexERP':'CMF1030'}"))
            {
                _showMessage.Value.ShowWarning($"Użytkownik {_loginService.Value.CurrentUser.Login} nie ma prawa do przeprowadzania operacji eksportu danych.");
                return;
            }
            var queryParams = e.Parameter as CardIndexCommandParam;
            var exportHandler = queryParams.GetInterface<IExport>();
            exportHandler?.ExportGridDataToExcel();

        }

        private void CanExecuteImportContacts(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Any exception from the dialog or from opening the file is caught and shown as an error
        /// message.
        /// </summary>
        private void ImportContactsExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                using (var openFileDialog = new OpenFileDialog
                {
                    Filter = "Dokument programu Excel|*.xlsx|Dokument programu Excel 97-2003|*.xls|Plik CSV|*.csv",
                    Multiselect = false,
                    Title = "Importowanie kontaktów"
                })
                {
                    // Only Cancel stops processing; any other dialog result goes on with the
                    // chosen file.
                    if (openFileDialog.ShowDialog() != DialogResult.Cancel)
                    {
                        var fileName = openFileDialog.FileName;
                        var fileInfo = new FileInfo(fileName);
                        var fileExtension = fileInfo.Extension;
                        // The extension test is case-sensitive, so a file ending in ".XLSX" does
                        // not match either branch.
                        if (fileExtension == ".xls" || fileExtension == ".xlsx")
                        {
                            // Opens the chosen workbook read-only and closes it at once; a missing
                            // or locked file throws here and is reported by the catch block.
                            using (File.Open(fileName, FileMode.Open, FileAccess.Read)) { }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _showMessage.Value.ShowError(ex.Message, null);
            }
        }
        #endregion
    }
}
