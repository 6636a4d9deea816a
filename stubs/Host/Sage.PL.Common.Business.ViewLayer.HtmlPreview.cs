// Stand-in for the ERP host's types (the host is not on these machines).
using System;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Sage.PL.Common.Controls;
using Sage.PL.Common.Interfaces.CardIndex;
using Unity;

namespace Sage.PL.Common.Business.ViewLayer.HtmlPreview;

// Preview of the card index's current row: its fields as an HTML table, read from the source registered for T.
public static class HtmlPreviewCommandHelper
{
    public static void Execute<T>(ExecutedRoutedEventArgs e, IUnityContainer container)
    {
        var id = (e.Parameter as CardIndexCommandParam)?.CurrentItemId;
        var row = container.Resolve<ICardIndexQueryableSource<T>>().GetData().FirstOrDefault(r => CardIndexGridControl.IdOf(r) == id);
        if (row == null)
            return;
        var cells = typeof(T).GetProperties().Select(p => $"<tr><th align='left'>{p.Name}</th><td>{WebUtility.HtmlEncode(Convert.ToString(p.GetValue(row)))}</td></tr>");
        var browser = new WebBrowser();
        browser.NavigateToString("<html><head><meta charset='utf-8'></head><body><table>" + string.Concat(cells) + "</table></body></html>");
        new Window { Title = "Podgląd", Width = 500, Height = 400, Content = browser }.Show();
    }

    public static bool CanExecute<T>(CanExecuteRoutedEventArgs e, IUnityContainer container) =>
        e.CanExecute = (e.Parameter as CardIndexCommandParam)?.CurrentItemId > 0;
}
