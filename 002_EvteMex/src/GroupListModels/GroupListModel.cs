/*
 * Holds one collection of GroupModel entries in a CPF object, keyed through the resource string
 * table rather than stored in a field.
 */
namespace GroupListModels
{
    using CPF;

    internal class GroupListModel : CpfObject
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public GroupListModel() { }
		
		/// <summary>
		/// The getter casts the untyped stored value, so a null entry passes through while a value
		/// of another type throws.
		/// </summary>
		public Collection<GroupModels.GroupModel> GroupListModelList
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get => (Collection<GroupModels.GroupModel>)this.GetValue(Resources.StringDecryptor.GetStringAt(25844));
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set => this.SetValue<Collection<GroupModels.GroupModel>>(value, Resources.StringDecryptor.GetStringAt(25844));
		}
    }
}
