/*
 * Builds the options dialog of the VAT-status check in code: a caption and a date picker whose
 * SelectedDate is bound two-way to VerificationDay of the view model set as DataContext.
 */
using System.Windows.Controls;
using System.Windows.Data;
using Sage.PL.Subjects.ApplicationLayer.Contractors.ViewModels;

namespace Sage.PL.Subjects.ViewLayer.Options
{
    /// <summary> Options view of the VAT status check: a date picker for the verification day. </summary>
    public class CheckContractorStatusInTaxPayerRegistryOptionsView : UserControl
    {
        public CheckContractorStatusInTaxPayerRegistryOptionsView(CheckContractorStatusInTaxPayerRegistryOptionsViewModel viewModel)
        {
            DataContext = viewModel;
            var datePicker = new DatePicker();
            // SelectedDate is a nullable DateTime while VerificationDay is not. If the picker is
            // cleared, the null cannot be written back, so VerificationDay keeps its previous
            // value, which is today by default.
            datePicker.SetBinding(DatePicker.SelectedDateProperty, new Binding(nameof(viewModel.VerificationDay)) { Mode = BindingMode.TwoWay });
            var panel = new StackPanel { Margin = new System.Windows.Thickness(10) };
            panel.Children.Add(new TextBlock { Text = "Sprawdź status podatnika VAT na dzień:" });
            panel.Children.Add(datePicker);
            Content = panel;
        }
    }
}
