// Stand-in for the ERP host's types (the host is not on these machines).
using System;
using Lorvomex.Common.Subjects.Contractors;

namespace Lorvomex.Common.Subjects;

public static class FContractors
{
    public static event EventHandler<CancelContractorChangingEventArgs> ContractorChanging;
}
