/*
 * Groups recent chat summaries under one catalog name; both values live in CpfObject's value store
 * under their property names.
 */
using CPF;
using System.Runtime.CompilerServices;
using ChatRecords2;

namespace App.RecentCatalogs
{
    class RecentCatalog : CpfObject
    {
        public string CatalogName
        {
            // The cast expects the stored value to be a string or null; any other type throws.
            [MethodImpl(MethodImplOptions.NoInlining)] get { return (string)this.GetValue("CatalogName"); }
            [MethodImpl(MethodImplOptions.NoInlining)] set { this.SetValue(value, "CatalogName"); }
        }
        public Collection<ChatSummary> RecentList
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return (Collection<ChatSummary>)this.GetValue("RecentList"); }
            [MethodImpl(MethodImplOptions.NoInlining)] set { this.SetValue(value, "RecentList"); }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public RecentCatalog()
        {
        }
    }
}
