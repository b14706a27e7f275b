/*
 * Named, described profile entry whose active flag starts false and is reported by IsActive
 * exactly as SetActive last stored it.
 */
using App.Core;

namespace App.Profiles
{
	internal class ProfileItem : IActivatable
	{
		internal string Name { get; set; }

		internal string Description { get; set; }

		public bool IsActive()
		{
			return this.isActive;
		}

		public void SetActive(bool value)
		{
			this.isActive = value;
		}

		private bool isActive;
	}
}
