// Stand-in for the ERP host's types (the host is not on these machines).
using Sage.PL.Common.Interfaces.CardIndex;

namespace Sage.PL.Common.Application.ViewModels.SideBars;

public class SideBarFiltersViewModel<T> : ICardIndexPlugin<T> { }
