/*
 * Holds one recent-chat entry's image path, nickname, sender and message, plus a list of same-type
 * entries that the constructor creates empty.
 */
using GroupModels2;
using System.Collections.Generic;
using ContactModels;

namespace RecentChatModels
{
	internal class RecentContact
	{
		public string HeadImagePath { get; set; }

		public string NickName { get; set; }

		public string Sender { get; set; }

		public string Message { get; set; }

		public List<RecentContact> RecentContactList { get; set; }

		public RecentContact()
		{
			this.RecentContactList = new List<RecentContact>();
		}
	}
}
