/*
 * Builds the options dialog of the bank-account check in code: a caption, two radio buttons and a
 * checkbox. Each control is bound two-way to the view model set as DataContext, so the user's
 * choices go straight into it. Both radio buttons share the group name Method, so checking one
 * unchecks the other, and the binding writes false into the other flag. The checkbox's visibility
 * follows IsDontShowThisDialogVisible through BooleanToVisibilityConverter, so false collapses it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Sage.PL.Subjects.ApplicationLayer.Contractors.ViewModels;

namespace Sage.PL.Subjects.ViewLayer.Options
{
    /// <summary>
    /// Options view of the bank accounts check: online service or flat file, and "don't show again" where it can be saved.
    /// </summary>
    public class CheckContractorBankAccounstInTaxPayerRegistryOptionsView : UserControl
    {
        public CheckContractorBankAccounstInTaxPayerRegistryOptionsView(CheckContractorBankAccounstInTaxPayerRegistryOptionsViewModel viewModel)
        {
            // The bindings below give only a path, so they resolve against this DataContext, which
            // every child inherits.
            DataContext = viewModel;
            var panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(new TextBlock { Text = "Sprawdź rachunki bankowe w wykazie podatników VAT:" });
            panel.Children.Add(Bound(new RadioButton { Content = "Usługa online (API)", GroupName = "Method" }, ToggleButtonIsChecked, nameof(viewModel.OnlineService)));
            panel.Children.Add(Bound(new RadioButton { Content = "Plik płaski", GroupName = "Method" }, ToggleButtonIsChecked, nameof(viewModel.FlatFile)));
            var dontShow = Bound(new CheckBox { Content = "Nie pokazuj więcej tego okna", Margin = new Thickness(0, 10, 0, 0) }, ToggleButtonIsChecked, nameof(viewModel.DontShowThisDialog));
            dontShow.SetBinding(VisibilityProperty, new Binding(nameof(viewModel.IsDontShowThisDialogVisible)) { Converter = new BooleanToVisibilityConverter() });
            panel.Children.Add(dontShow);
            Content = panel;
        }

        /// <summary>
        /// Shortcut for ToggleButton.IsCheckedProperty, which RadioButton and CheckBox both
        /// inherit.
        /// </summary>
        private static DependencyProperty ToggleButtonIsChecked => System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty;

        /// <summary>
        /// Binds the given property two-way to a view-model path and returns the same element, so a
        /// control can be built and bound in one expression.
        /// </summary>
        private static T Bound<T>(T element, DependencyProperty property, string path) where T : FrameworkElement
        {
            element.SetBinding(property, new Binding(path) { Mode = BindingMode.TwoWay });
            return element;
        }
    }
}
