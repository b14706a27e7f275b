/*
 * Holds a contact's nickname, signature, remark and alias, plus a list of FriendGroup objects of
 * its own type, so instances can nest; remark and alias are reached only through get/set methods.
 */
using System.Collections.Generic;
using GroupModels2;
using ContactModels;

namespace ContactModels
{
	internal class FriendGroup
	{
		private string remark;

		private string alias;

		public string NickName { get; set; }

		public string GetRemark()
		{
			return this.remark;
		}

		public void SetRemark(string value)
		{
			this.remark = value;
		}

		public string Signature { get; set; }

		public string GetAlias()
		{
			return this.alias;
		}

		public void SetAlias(string value)
		{
			this.alias = value;
		}

		public List<FriendGroup> FriendGroupList { get; set; }

		/// <summary>
		/// Starts the nested list empty so a new instance can take entries at once.
		/// </summary>
		public FriendGroup()
		{
			this.FriendGroupList = new List<FriendGroup>();
		}
	}
}
