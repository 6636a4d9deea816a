/*
 * Subclasses the contact persons module and overrides three hooks the base calls: the navigation
 * group name, the module-wide permission check and the single-permission check. The module-wide
 * check sends a fixed key down the same HasPermission path, so every answer comes from
 * SafeVerifyAccess on one lazily created manager.
 */
using System;
using Sage.PL.App.Interfaces;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Interfaces.CardIndex;
using Sage.PL.Navigation.Interfaces;
using Sage.PL.Users.Interfaces.Services;
using Unity;

namespace Sage.PL.Forte.Subjects.Module
{
    /// <summary>
    /// The contact persons module that the host loads: contacts sit in the "Kartoteki" navigation group, beside the
    /// contractors, and permissions are asked of the host's permissions manager.
    /// </summary>
    public class ForteContactPersonsModule : ContactPersonsModule
    {
        #region Fields

        /// <summary>
        /// Passed unchanged to the permissions manager by HasModulePermission; SafeVerifyAccess
        /// decides how to read it.
        /// </summary>
        private const string ContactsModulePermission = "{'Lorvomex':'1300','LorvomexERP':'CMF1300'}";

        /// <summary>
        /// Lazy, so the constructor only stores it and the manager is created on the first
        /// permission check.
        /// </summary>
        private readonly Lazy<IPermissionsManager> permissionsManager;

        #endregion

        #region Constructors

        /// <summary>
        /// Every argument but the last goes to the base module unchanged; only the permissions
        /// manager is kept here.
        /// </summary>
        public ForteContactPersonsModule(
            IUnityContainer container,
            Lazy<IShellNavigator> shellNavigator,
            Lazy<IAppNavigator> appNavigator,
            Lazy<ILoginService> loginService,
            Lazy<ICardIndexFormsNavigator> cardIndexFormsNavigator,
            Lazy<IShowMessage> showMessage,
            Lazy<ICardIndexLastViewedItemsRepository> lastViewedItemsRepository,
            Lazy<IPermissionsManager> permissionsManager)
            : base(container, shellNavigator, appNavigator, loginService, cardIndexFormsNavigator, showMessage, lastViewedItemsRepository)
        {
            this.permissionsManager = permissionsManager;
        }

        #endregion

        #region ContactPersonsModule members

        protected override string GetContactManagerGroupName()
        {
            return "Kartoteki";
        }

        protected override bool HasModulePermission()
        {
            return HasPermission(ContactsModulePermission);
        }

        protected override bool HasPermission(string permission)
        {
            // Module-wide and single checks both end here; reading Value on the first call creates
            // the manager.
            return permissionsManager.Value.SafeVerifyAccess(permission);
        }

        #endregion
    }
}
