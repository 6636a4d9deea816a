using System;
using System.ComponentModel;

namespace Sage.PL.Subjects.ApplicationLayer.Contractors.ViewModels
{
    /// <summary> Options of the VAT status check: the day the status is checked for. </summary>
    public class CheckContractorStatusInTaxPayerRegistryOptionsViewModel : INotifyPropertyChanged
    {
        private DateTime verificationDay = DateTime.Today;

        public event PropertyChangedEventHandler PropertyChanged;

        public DateTime VerificationDay
        {
            get { return verificationDay; }
            set { verificationDay = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(VerificationDay))); }
        }
    }
}
