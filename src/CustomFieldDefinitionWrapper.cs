/*
 * Plain settable data holder with an int id, a Type, three strings and an optional Guid, and no
 * behaviour of its own.
 */
using System;

namespace Sage.PL.Forte.Subjects.Module
{
    internal class CustomFieldDefinitionWrapper
    {
        public int Id { get; set; }
        public Type Type { get; set; }
        public string VisibleName { get; set; }
        public string DisplayName { get; set; }
        public string Symbol { get; set; }
        public Guid? ElementKindGuid { get; set; }
    }
}
