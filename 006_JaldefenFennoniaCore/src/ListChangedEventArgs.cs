/*
 * Carries one list change, its index and item, to generic list-changed handlers; both values are
 * fixed at construction.
 */
using System;
namespace Jaldefen.Fennonia.Core
{
	public delegate void ListChangedEventHandler<T>(object sender, ListChangedEventArgs<T> e);

	public class ListChangedEventArgs<T> : EventArgs
	{
		public int Index { get; private set; }

		public T Item { get; private set; }


		public ListChangedEventArgs(int index, T item)
		{
			this.Index = index;
			this.Item = item;
		}
	}
}
