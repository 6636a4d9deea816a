// Stand-in for the ERP host's types (the host is not on these machines).
using System;

namespace Sage.PL.Common.Tools;

public static class ObjectExtensions
{
    public static T Ensure<T>(this object obj) where T : class => obj as T;
}

public static class MemoryCleanupHelper
{
    public static void Collect() => GC.Collect();
}
