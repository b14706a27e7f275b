/*
 * Wraps a single list of CatalogItem entries in a CPF object. The list is stored under a
 * resource-table key, so every read and write passes through GetValue and SetValue.
 */
namespace FriendListModels
{
    using CPF;
	using CatalogModels;
	
    internal class FriendListModel : CpfObject
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public FriendListModel() { }
		
		/// <summary>
		/// The value is read untyped and cast, so anything other than a
		/// Collection&lt;CatalogItem&gt; stored under this key throws on read.
		/// </summary>
		public Collection<CatalogItem> FriendListModelList
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get => (Collection<CatalogItem>)this.GetValue(Resources.StringDecryptor.GetStringAt(25766));
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set => this.SetValue<Collection<CatalogItem>>(value, Resources.StringDecryptor.GetStringAt(25766));
		}
    }
}
