/*
 * Describes one catalog entry as a CPF object with two text values and a list of member items.
 * None of them has a backing field: each getter and setter goes through the object's keyed
 * GetValue and SetValue, and the key is fetched from the resource string table on every access.
 */
namespace CatalogModels
{
    using CPF;

    internal class CatalogItem : CpfObject 
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public CatalogItem() { }
        /// <summary>
        /// The key is the same one GroupModel.CatalogName uses, so both types store this value
        /// under one property name.
        /// </summary>
        public string CatalogName
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get => this.GetValue<string>(Resources.StringDecryptor.GetStringAt(10788));
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set => this.SetValue<string>(value, Resources.StringDecryptor.GetStringAt(10788));
		}
		
		public string CatalogAndNumber
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get => this.GetValue<string>(Resources.StringDecryptor.GetStringAt(25808));
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set => this.SetValue<string>(value, Resources.StringDecryptor.GetStringAt(25808));
		}
		
		/// <summary>
		/// The key is the same one UserListModel.UserList uses. The stored object is cast on read,
		/// so a value of any other type would throw InvalidCastException.
		/// </summary>
		public Collection<Contacts.MemberItem> UserList
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get => (Collection<Contacts.MemberItem>)this.GetValue(Resources.StringDecryptor.GetStringAt(10814));
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set => this.SetValue<Collection<Contacts.MemberItem>>(value, Resources.StringDecryptor.GetStringAt(10814));
		}
    }
}
