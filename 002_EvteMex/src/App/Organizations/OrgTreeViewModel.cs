/*
 * Holds the list of ContactModel nodes for the organization tree view, stored in CpfObject's value
 * store under the property's own name.
 */
using CPF;
using System.Runtime.CompilerServices;
using App.OrganizationModels;

namespace App.Organizations
{
    class OrgTreeViewModel : CpfObject
    {
        public Collection<ContactModel> OrganizationList
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return (Collection<ContactModel>)this.GetValue("OrganizationList"); }
            [MethodImpl(MethodImplOptions.NoInlining)] set { this.SetValue(value, "OrganizationList"); }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public OrgTreeViewModel()
        {
        }
    }
}
