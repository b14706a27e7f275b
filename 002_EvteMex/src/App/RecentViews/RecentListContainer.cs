/*
 * Holds the list of RecentCatalog groups for the recent-chats view, stored in CpfObject's value
 * store under the name "RecentListModels".
 */
using CPF;
using System.Runtime.CompilerServices;
using App.RecentCatalogs;

namespace App.RecentViews
{
    class RecentListContainer : CpfObject
    {
        public Collection<RecentCatalog> RecentListModels
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return (Collection<RecentCatalog>)this.GetValue("RecentListModels"); }
            [MethodImpl(MethodImplOptions.NoInlining)] set { this.SetValue(value, "RecentListModels"); }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public RecentListContainer()
        {
        }
    }
}
