/*
 * Holds the choices of the bank-account check options dialog for two-way binding. Each setter
 * stores the value and raises PropertyChanged with the property's own name, which CallerMemberName
 * supplies. Nothing here keeps OnlineService and FlatFile opposite; the options view does that by
 * binding both to radio buttons of one group.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Sage.PL.Subjects.ApplicationLayer.Contractors.ViewModels
{
    /// <summary>
    /// Options of the bank accounts check: online service or the day's flat file, and "don't show this dialog again".
    /// </summary>
    public class CheckContractorBankAccounstInTaxPayerRegistryOptionsViewModel : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// The online service is the preselected method; the other flags start false.
        /// </summary>
        private bool onlineService = true;
        private bool flatFile;
        private bool dontShowThisDialog;
        /// <summary>
        /// Starts false, so the options view keeps the checkbox collapsed until a caller sets it.
        /// </summary>
        private bool isDontShowThisDialogVisible;

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        #region Properties

        public bool OnlineService { get { return onlineService; } set { Set(ref onlineService, value); } }

        public bool FlatFile { get { return flatFile; } set { Set(ref flatFile, value); } }

        public bool DontShowThisDialog { get { return dontShowThisDialog; } set { Set(ref dontShowThisDialog, value); } }

        public bool IsDontShowThisDialogVisible { get { return isDontShowThisDialogVisible; } set { Set(ref isDontShowThisDialogVisible, value); } }

        #endregion

        /// <summary>
        /// Raises the event on every write, even when the value is unchanged.
        /// </summary>
        private void Set(ref bool field, bool value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
