/*
 * Keeps one collection of ModelItem entries in a CPF object, reached only through GetValue and
 * SetValue with a resource-table key.
 */
namespace ModelHolders
{
    using CPF;
	using RequestModels;
	
    internal class ModelHolder : CpfObject
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ModelHolder() { }
		
		/// <summary>
		/// This getter uses the typed GetValue&lt;T&gt; instead of casting the untyped result,
		/// unlike the list getters in the other models.
		/// </summary>
		public Collection<ModelItem> Models
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get => this.GetValue<Collection<ModelItem>>(Resources.StringDecryptor.GetStringAt(25906));
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set => this.SetValue<Collection<ModelItem>>(value, Resources.StringDecryptor.GetStringAt(25906));
		}
    }
}
