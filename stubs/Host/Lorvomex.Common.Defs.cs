// Stand-in for the ERP host's types (the host is not on these machines).
using System;

namespace Lorvomex.Common.Defs;

public class CIdentifier
{
    public CIdentifier(int intId, Guid guidId)
    {
        this.IntId = intId;
        this.GuidId = guidId;
    }

    public int IntId { get; }
    public Guid GuidId { get; }
}
