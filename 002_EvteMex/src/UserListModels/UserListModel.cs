/*
 * Holds one collection of MemberItem entries in a CPF object, keyed through the resource string
 * table.
 */
namespace UserListModels
{
    using CPF;
	using Contacts;
	
    internal class UserListModel : CpfObject 
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public UserListModel() { }
		
		/// <summary>
		/// This shares its key with CatalogItem.UserList. The cast on read throws if anything other
		/// than a Collection&lt;MemberItem&gt; is stored.
		/// </summary>
		public Collection<MemberItem> UserList
		{
		    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get => (Collection<MemberItem>)this.GetValue(Resources.StringDecryptor.GetStringAt(10814));
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set => this.SetValue<Collection<MemberItem>>(value, Resources.StringDecryptor.GetStringAt(10814));
		}
    }
}
