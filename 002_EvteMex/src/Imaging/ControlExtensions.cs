/*
 * Extension helpers for CPF windows, tree views, text boxes and images. They place and show
 * windows, expand tree items, save an image to a new file, move the caret to the end before
 * focusing, map a bool to visibility and sort control collections in place. SortControls checks
 * item types and then hands the whole range to the recursive QuickSort.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CPF;
using CPF.Controls;
using CPF.Drawing;
using ESBasic.Loggers;
using Assets;
using Resources;
using Collections;
using e2KfFTeZx89GM2qPQ4b;

namespace Imaging
{
	internal static class ControlExtensions
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void CenterOver(this Window child, Window parent)
		{
			bool missing = parent == null || child == null;
			if (!missing)
			{
				// Offsets the parent's position by half the size difference; for example, parent X
				// 100, width 800 and child width 400 give X 300. A child wider than the parent
				// gets a negative offset and overhangs both sides.
				PixelPoint point = new PixelPoint(parent.Position.X + (int)(parent.Width.Value - child.Width.Value) / 2, parent.Position.Y + (int)(parent.Height.Value - child.Height.Value) / 2);
				child.Position = point;
			}
		}

		/// <summary>
		/// Selects the whole text of the box; a box not made yet (the name dialog calls it from
		/// its constructor, before its tree) has nothing to select.
		/// </summary>
		public static void SelectAllText(TextBox box)
		{
			box?.SelectAll();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ShowTopmost(this Window win)
		{
			try
			{
				// TopMost is raised only around Show to bring the window forward, then cleared so
				// it does not stay above other windows; failures are logged, not rethrown.
				win.TopMost = true;
				win.Show();
				win.TopMost = false;
			}
			catch (Exception ex)
			{
				AvatarCache.GetLogger().Log(ex, StringDecryptor.GetStringAt(1980), ErrorLevel.High);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Task<object> ShowDialogCentered(this Window win, Window parent)
		{
			win.TopMost = true;
			// The dialog task is returned without being awaited, so centring and clearing TopMost
			// run as soon as the call returns.
			Task<object> result = win.ShowDialog(parent);
			win.CenterOver(parent);
			win.TopMost = false;
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ExpandFirstItem(this TreeView tv)
		{
			List<TreeViewItem> allitem = tv.AllItems().ToList<TreeViewItem>();
			bool isEmpty = allitem == null || allitem.Count == 0;
			if (!isEmpty)
			{
				TreeViewItem first = allitem[0];
				bool hasFirst = first != null;
				if (hasFirst)
				{
					first.IsExpanded = true;
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ExpandAll(this TreeView tv)
		{
			List<TreeViewItem> allitem = tv.AllItems().ToList<TreeViewItem>();
			for (int i = 0; i < allitem.Count; i++)
			{
				TreeViewItem item = allitem[i];
				bool hasItem = item != null;
				if (hasItem)
				{
					item.ExpandSubtree();
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void SaveToFile(this Image img, string path)
		{
			using (FileStream fs = new FileStream(path, FileMode.CreateNew))
			{
				byte[] data = ImageHelper.ImageToBytes(img);
				fs.Write(data, 0, data.Length);
				fs.Flush();
				fs.Close();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void FocusEnd(this TextBox txtbox)
		{
			ControlExtensions.FocusContext context = new ControlExtensions.FocusContext();
			context.textBox = txtbox;
			// Replaces the caret with one index equal to the document's child count, which puts it
			// after the last child.
			context.textBox.CaretIndex.Clear();
			context.textBox.CaretIndex.Add((uint)context.textBox.Document.Children.Count);
			// Focus runs as a separate task, and the context object carries the box to it.
			Task.Factory.StartNew(new Action(context.Focus2));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Visibility ToVisibility(this bool value)
		{
			return value ? Visibility.Visible : Visibility.Collapsed;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void SortControls<T>(this SortableCollection<T> source, Comparison<T> comparison) where T : Control
		{
			using (IEnumerator<T> enumerator = source.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					T item = enumerator.Current;
					Control control = item as Control;
					// A null item also fails this test, so any null entry throws.
					bool isMatch = (object)control is T;
					if (!isMatch)
					{
						throw new Exception(string.Format(StringDecryptor.GetStringAt(2036), typeof(T)));
					}
				}
			}
			// An empty collection gives last -1, which QuickSort treats as nothing to sort.
			ControlExtensions.QuickSort<T>(source, 0, source.Count - 1, comparison);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void QuickSort<T>(IList<T> list, int first, int last, Comparison<T> comparison)
		{
			bool hasRange = first < last;
			if (hasRange)
			{
				// Partitions around the first item by filling holes: items comparing greater than
				// the pivot move right, the rest move left, and the pivot lands at i. For example,
				// with [3,1,2], 2 fills slot 0, i walks to 2, and 3 lands there to give [2,1,3];
				// then range 0..1 sorts to [1,2,3].
				T p = list[first];
				int i = first;
				int j = last;
				while (i < j)
				{
					while (i < j)
					{
						bool isGreater = comparison(list[j], p) > 0;
						if (!isGreater)
						{
							list[i] = list[j];
							i++;
							break;
						}
						j--;
					}
					while (i < j)
					{
						bool isGreater = comparison(list[i], p) > 0;
						if (isGreater)
						{
							list[j] = list[i];
							j--;
							break;
						}
						i++;
					}
				}
				list[i] = p;
				ControlExtensions.QuickSort<T>(list, first, i - 1, comparison);
				ControlExtensions.QuickSort<T>(list, i + 1, last, comparison);
			}
		}

		private sealed class FocusContext
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal void Focus2()
			{
				this.textBox.Focus();
			}

			public TextBox textBox;
		}
	}
}
