// Stand-in for the ERP host's types (the host is not on these machines).
namespace Sage.PL.App.Interfaces.DTO;

public class OpenViewParams
{
    public bool OpenFullScreen { get; set; }
    public string ViewType { get; set; }
    public string Title { get; set; }
    public bool ShowProgressControl { get; set; }
    public int ProgressDelay { get; set; }
    public bool OpenUsingLastFrameParams { get; set; }
}
