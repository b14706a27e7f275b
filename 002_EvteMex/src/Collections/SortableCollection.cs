using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Collections
{
	/// <summary>
	/// Provides a dynamic data collection that provides notifications when items get added, removed, or when the whole list is refreshed.
	/// </summary>
	/// <typeparam name="T">元素类型。</typeparam>
	internal class SortableCollection<T> : ObservableCollection<T> where T : class
	{

		[MethodImpl(MethodImplOptions.NoInlining)]
		public SortableCollection()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public SortableCollection(List<T> list) : base(list)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public SortableCollection(IEnumerable<T> collection) : base(collection)
		{
		}

		/// <summary>
		/// 确定 <see cref="T:Collections.SortableCollection`1" /> 中是否存在与指定条件相匹配的元素。
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Exists(Predicate<T> match)
		{
			foreach (T s in Items)
			{
				if (match(s))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// 后去匹配指定条件的元素。
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public T Find(Predicate<T> match)
		{
			foreach (T s in Items)
			{
				if (match(s))
				{
					return s;
				}
			}
			// For a class type this is null, so a null element that matches cannot be told apart
			// from no match.
			return default(T);
		}

		/// <summary>
		/// 获取匹配指定任何元素。
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ObservableCollection<T> FindAll(Predicate<T> match)
		{
			// A new, separate collection; later changes to it do not affect this one.
			ObservableCollection<T> observableCollection = new ObservableCollection<T>();
			foreach (T t in Items)
			{
				if (match(t))
				{
					observableCollection.Add(t);
				}
			}
			return observableCollection;
		}

		/// <summary>
		/// 添加一组元素到集合。
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddRange(IEnumerable<T> collection)
		{
			foreach (T s in collection)
			{
				// Add raises the change notice for each added element.
				Add(s);
			}
		}

		/// <summary>
		/// 按指定的比较函数，将元素插入到第一个不小于它的元素之前。
		/// </summary>
		/// <param name="item"></param>
		/// <param name="comparison"></param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void InsertSorted(T item, Comparison<T> comparison)
		{
			if (Count == 0)
			{
				// An empty list takes the item directly without calling comparison.
				Add(item);
			}
			else
			{
				bool flag2 = false;
				for (int i = 0; i < Count; i++)
				{
					// Inserts before the first element that compares greater or equal, so an equal
					// item lands ahead of existing equals; the scan is linear in Count.
					if (comparison(base[i], item) >= 0)
					{
						// InsertItem raises the change notice, as Add does in the other branches.
						InsertItem(i, item);
						flag2 = true;
						break;
					}
				}
				if (!flag2)
				{
					Add(item);
				}
			}
		}

		/// <summary>
		/// 按用户指定的比较函数对此集合中的元素进行排序。
		/// </summary>
		/// <param name="comparison"></param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Sort(Comparison<T> comparison)
		{
			// Items is sorted in place, bypassing the notifying methods, so a reset notice is
			// raised afterwards; an empty list gives right = -1 and the call does nothing.
			SortableCollection<T>.QuickSort(Items, 0, Items.Count - 1, comparison);
			OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		/// <param name="items"></param>
		/// <param name="left"></param>
		/// <param name="right"></param>
		/// <param name="comparison"></param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void QuickSort(IList<T> items, int left, int right, Comparison<T> comparison)
		{
			if (left < right)
			{
				// The left element is the pivot; already sorted input makes the recursion depth
				// linear in the range size.
				T y = items[left];
				int i = left;
				int j = right;
				while (i < j)
				{
					while (i < j)
					{
						// Elements at or below the pivot move to the left hole; greater ones stay
						// right, so equal elements may change order.
						if (comparison(items[j], y) <= 0)
						{
							items[i] = items[j];
							i++;
							break;
						}
						j--;
					}
					while (i < j)
					{
						if (comparison(items[i], y) > 0)
						{
							items[j] = items[i];
							j--;
							break;
						}
						i++;
					}
				}
				// When i meets j the remaining hole takes the pivot, which is then in its final
				// position.
				items[i] = y;
				SortableCollection<T>.QuickSort(items, left, i - 1, comparison);
				SortableCollection<T>.QuickSort(items, i + 1, right, comparison);
			}
		}
	}
}
