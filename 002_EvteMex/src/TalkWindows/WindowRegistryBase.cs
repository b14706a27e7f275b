/*
 * Tracks a chat client's windows for one set of user, group and organization types. Subclasses
 * build windows through the abstract Create methods, and the public methods hold them in single
 * slots (main, profile, tagged, session). Each window's Closing handler clears its slot, so the
 * next request builds a fresh window. A string-keyed store supports lookup and closing by id, and
 * user names come from the context's directory. Window event handlers are added and removed
 * without locks.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace TalkWindows
{
	internal abstract class WindowRegistryBase<TUser, TGroup, TOrgItem> : Foundation.IWindowManager, Events.IChatHost
		where TUser : class, TalkBase.IUser, new()
		where TGroup : TalkBase.IGroup, new()
		where TOrgItem : TalkBase.IOrgItem, new()
	{
		private ESBasic.ObjectManagement.Managers.ObjectManager<string, CPF.Controls.Window> unitWindows;
		private CPF.Controls.Window busyWindow;
		private CPF.Controls.Window activeWindow;
		protected TalkClient.ChatContext<TUser, TGroup, TOrgItem> directory;
		private ESBasic.CbGeneric<CPF.Controls.Window, TalkBase.IUnit> windowEvent;
		private CPF.Controls.Window profileWindow;
		private CPF.Controls.Window taggedWindow;
		private CPF.Controls.Window sessionWindow;

		protected abstract CPF.Controls.Window CreateKeyedWindow(string key);

		protected abstract CPF.Controls.Window CreateNamedWindow(string name);

		protected abstract CPF.Controls.Window CreateMainWindow();

		protected abstract CPF.Controls.Window CreateProfileWindow(string id);

		protected abstract CPF.Controls.Window CreateTaggedWindow(string id, string text, List<string> items);

		protected abstract CPF.Controls.Window CreateSessionWindow(string id);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SubscribeWindowEvent(ESBasic.CbGeneric<CPF.Controls.Window, TalkBase.IUnit> handler)
		{
			// Lock-free add: read the delegate, combine the handler into it, and publish the
			// result only if no other thread changed the field in between; otherwise retry from
			// the value that was found.
			ESBasic.CbGeneric<CPF.Controls.Window, TalkBase.IUnit> current = windowEvent;
			ESBasic.CbGeneric<CPF.Controls.Window, TalkBase.IUnit> previous;
			do
			{
				previous = current;
				ESBasic.CbGeneric<CPF.Controls.Window, TalkBase.IUnit> combined = (ESBasic.CbGeneric<CPF.Controls.Window, TalkBase.IUnit>)System.Delegate.Combine(previous, handler);
				// CompareExchange returns the field's prior value, so the loop ends once that
				// value equals the one the combined delegate was built from.
				current = System.Threading.Interlocked.CompareExchange(ref windowEvent, combined, previous);
			}while (current != previous);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void UnsubscribeWindowEvent(ESBasic.CbGeneric<CPF.Controls.Window, TalkBase.IUnit> handler)
		{
			ESBasic.CbGeneric<CPF.Controls.Window, TalkBase.IUnit> current = windowEvent;
			ESBasic.CbGeneric<CPF.Controls.Window, TalkBase.IUnit> previous;
			do
			{
				previous = current;
				// Delegate.Remove drops the last occurrence of the handler and leaves the list
				// unchanged if the handler is absent; removing the only handler leaves null.
				ESBasic.CbGeneric<CPF.Controls.Window, TalkBase.IUnit> remaining = (ESBasic.CbGeneric<CPF.Controls.Window, TalkBase.IUnit>)System.Delegate.Remove(previous, handler);
				current = System.Threading.Interlocked.CompareExchange(ref windowEvent, remaining, previous);
			}while (current != previous);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public WindowRegistryBase(TalkClient.ChatContext<TUser, TGroup, TOrgItem> context)
		{
			// The store starts empty, and the id-based lookup and close methods read from it.
			unitWindows = new ESBasic.ObjectManagement.Managers.ObjectManager<string, CPF.Controls.Window>();
			directory = context;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public WindowModels.WindowKind GetWindowState()
		{
			// This returns the enum's default value whatever windows exist.
			return default(WindowModels.WindowKind);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void CloseWindow(string id)
		{
			CPF.Controls.Window window = unitWindows.Get(id);
			// If no window is stored under the id, nothing is closed.
			if (window != null)
			{
				window.Close();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ActivateWindow(string id)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public CPF.Controls.Window GetWindowByKey(string id)
		{
			return unitWindows.Get(id);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public List<CPF.Controls.Window> GetAllWindows()
		{
			return unitWindows.GetAll();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void CloseAllWindows()
		{
			// Closes every window that the store's GetAll returns at this moment.
			foreach (CPF.Controls.Window window in unitWindows.GetAll())
			{
				window.Close();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetUserName(string id)
		{
			TalkBase.IUnit unit = directory.GetTalkDirectory().GetOrLoadUser(id);
			// A user the directory cannot supply yields an empty string instead of a name.
			if (unit == null)
			{
				return "";
			}
			return unit.Name;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public CPF.Controls.Window GetActiveWindow()
		{
			// Reuses the cached main window; CreateMainWindow runs again only after this window's
			// Closing handler has cleared the slot.
			if (activeWindow != null)
			{
				return activeWindow;
			}
			activeWindow = CreateMainWindow();
			activeWindow.Closing += new System.EventHandler<CPF.Controls.ClosingEventArgs>(OnActiveWindowClosing);
			return activeWindow;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void OnActiveWindowClosing(object sender, CPF.Controls.ClosingEventArgs args)
		{
			activeWindow = null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsWindowBusy()
		{
			return busyWindow != null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public CPF.Controls.Window FindWindowById(string id)
		{
			// The id is ignored while a profile window is cached. For example, FindWindowById("a")
			// followed by FindWindowById("b") returns the "a" window until it closes.
			if (profileWindow != null)
			{
				return profileWindow;
			}
			profileWindow = CreateProfileWindow(id);
			profileWindow.Closing += new System.EventHandler<CPF.Controls.ClosingEventArgs>(OnProfileWindowClosing);
			return profileWindow;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void OnProfileWindowClosing(object sender, CPF.Controls.ClosingEventArgs args)
		{
			// Clearing unconditionally works here because a new profile window is created only
			// when the slot is empty, so the sender is always the slot's window.
			profileWindow = null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public CPF.Controls.Window OpenWindow(string id, string text, List<string> items)
		{
			// Each call replaces the slot without closing the previous window. The older window's
			// Closing handler clears the slot only while the slot still holds that window.
			taggedWindow = CreateTaggedWindow(id, text, items);
			// The id is stored in Tag so that GetOpenWindow can match it later.
			taggedWindow.Tag =  id;
			taggedWindow.Closing += new System.EventHandler<CPF.Controls.ClosingEventArgs>(OnTaggedWindowClosing);
			return taggedWindow;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void OnTaggedWindowClosing(object sender, CPF.Controls.ClosingEventArgs args)
		{
			// Without the reference check, closing an older window would drop the newer one from
			// the slot.
			if (ReferenceEquals(sender, taggedWindow))
				taggedWindow = null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool HasOpenWindows()
		{
			// This is true while the window from the latest OpenWindow call has not started
			// closing.
			return taggedWindow != null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public CPF.Controls.Window GetOpenWindow(string id)
		{
			if (taggedWindow == null)
			{
				return null;
			}
			// Tag's string form is compared with the id. For example, after OpenWindow("42", ...),
			// GetOpenWindow("42") returns the window and GetOpenWindow("7") returns null.
			if (taggedWindow.Tag.ToString() == id)
			{
				return taggedWindow;
			}
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public CPF.Controls.Window GetWindowByName(string id)
		{
			// As in OpenWindow, every call builds a new window and replaces the slot without
			// closing the previous one.
			sessionWindow = CreateSessionWindow(id);
			sessionWindow.Tag =  id;
			sessionWindow.Closing += new System.EventHandler<CPF.Controls.ClosingEventArgs>(OnSessionWindowClosing);
			return sessionWindow;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void OnSessionWindowClosing(object sender, CPF.Controls.ClosingEventArgs args)
		{
			// The reference check keeps a newer session window in the slot when an older one
			// closes.
			if (ReferenceEquals(sender, sessionWindow))
				sessionWindow = null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsMainWindowVisible()
		{
			// Reports whether the session slot currently holds a window.
			return sessionWindow != null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public CPF.Controls.Window GetWindowByTitle(string id)
		{
			if (sessionWindow == null)
			{
				return null;
			}
			// The match uses the id stored in Tag by GetWindowByName, compared by string form.
			if (sessionWindow.Tag.ToString() == id)
			{
				return sessionWindow;
			}
			return null;
		}
	}
}
