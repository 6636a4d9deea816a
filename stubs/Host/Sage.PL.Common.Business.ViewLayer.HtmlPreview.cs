// Stand-in for the ERP host's types (the host is not on these machines).
using System.Windows.Input;
using Unity;

namespace Sage.PL.Common.Business.ViewLayer.HtmlPreview;

public static class HtmlPreviewCommandHelper
{
    public static void Execute<T>(ExecutedRoutedEventArgs e, IUnityContainer container) { }

    public static bool CanExecute<T>(CanExecuteRoutedEventArgs e, IUnityContainer container)
    {
        e.CanExecute = true;
        return true;
    }
}
