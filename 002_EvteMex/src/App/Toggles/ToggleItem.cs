/*
 * Labelled toggle whose IsActive returns the flag last passed to SetActive, false by default.
 */
using App.Core;

namespace App.Toggles
{
	internal class ToggleItem : IActivatable
	{
		public bool IsActive()
		{
			return this.isActive;
		}

		public void SetActive(bool value)
		{
			this.isActive = value;
		}

		internal string Label { get; set; }

		private bool isActive;
	}
}
