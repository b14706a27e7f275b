/*
 * Describes one named group of CydebexGroup items as a CPF object. Both properties live in the
 * keyed value store. The name key matches CatalogItem's, so either type's CatalogName is set and
 * read the same way.
 */
namespace GroupModels
{
    using CPF;

    internal class GroupModel : CpfObject 
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public GroupModel() { }
		
		/// <summary>
		/// This getter reads the value untyped and casts it, where CatalogItem uses the typed
		/// GetValue&lt;string&gt;. A non-string value here throws instead of being converted.
		/// </summary>
		public string CatalogName
		{
		    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get => (string)this.GetValue(Resources.StringDecryptor.GetStringAt(10788));
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set => this.SetValue<string>(value, Resources.StringDecryptor.GetStringAt(10788));
		}
		
		/// <summary>
		/// Each GroupModel carries its own collection under its own key. Replacing it through the
		/// setter swaps the whole collection rather than editing entries.
		/// </summary>
		public Collection<EvteMex.CydebexGroup> GroupList
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get => (Collection<EvteMex.CydebexGroup>)this.GetValue(Resources.StringDecryptor.GetStringAt(25884));
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set => this.SetValue<Collection<EvteMex.CydebexGroup>>(value, Resources.StringDecryptor.GetStringAt(25884));
		}
    }
}
