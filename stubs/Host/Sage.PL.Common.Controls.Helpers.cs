// Stand-in for the ERP host's types (the host is not on these machines).
using System;
using System.Windows.Forms;
using Sage.PL.Common.Interfaces;

namespace Sage.PL.Common.Controls.Helpers;

public static class CardIndexPluginsDataHelper
{
    public static int? GetSelectedKindId(CardIndexCommandParam param, bool arg2 = true) => Selected(param, "KindId");

    public static int? GetSelectedCatalogId(CardIndexCommandParam param, bool arg2 = true) => Selected(param, "CatalogId");

    private static int? Selected(CardIndexCommandParam param, string filter) =>
        param != null && param.SelectedFilters.TryGetValue(filter, out var id) ? id : null;
}

public static class ExportDataHelper
{
    // Null when the user cancels.
    public static string GetSavePath(IShowMessage showMessage)
    {
        try
        {
            using (var dialog = new SaveFileDialog { Filter = "Dokument programu Excel|*.xlsx", DefaultExt = "xlsx", Title = "Eksport do Excela" })
            {
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : null;
            }
        }
        catch (Exception ex)
        {
            showMessage?.ShowError(ex.Message);
            return null;
        }
    }
}

// Shows the wait cursor until disposed.
public class WaitCursor : IDisposable
{
    private readonly System.Windows.Input.Cursor previous = System.Windows.Input.Mouse.OverrideCursor;

    public WaitCursor()
    {
        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
    }

    public void Dispose() => System.Windows.Input.Mouse.OverrideCursor = previous;
}
