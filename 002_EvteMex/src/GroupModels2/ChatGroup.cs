/*
 * Holds a chat group's key, name, description and notice, with key, description and notice kept in
 * private fields behind get/set methods, plus a list of FriendGroup members.
 */
using GroupModels2;
using System.Collections.Generic;
using ContactModels;

namespace GroupModels2
{
	internal class ChatGroup
	{
		private string groupKey;

		private string description;

		private string notice;

		public string GetGroupKey()
		{
			return this.groupKey;
		}

		public void SetGroupKey(string value)
		{
			this.groupKey = value;
		}

		public string GroupName { get; set; }

		public string GetDescription()
		{
			return this.description;
		}

		public void SetDescription(string value)
		{
			this.description = value;
		}

		public string GetNotice()
		{
			return this.notice;
		}

		public void SetNotice(string value)
		{
			this.notice = value;
		}

		/// <summary>
		/// The constructor gives an empty list, but this public setter can replace it, even with
		/// null.
		/// </summary>
		public List<FriendGroup> GroupList { get; set; }

		public ChatGroup()
		{
			this.GroupList = new List<FriendGroup>();
		}
	}
}
