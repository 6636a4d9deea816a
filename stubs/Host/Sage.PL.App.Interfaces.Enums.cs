// Stand-in for the ERP host's types (the host is not on these machines).
namespace Sage.PL.App.Interfaces.Enums;

public enum WindowLayoutType { PopupSmall, PopupMedium, PopupLarge }
