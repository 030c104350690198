/*
 * Keeps items of type S as W entries built by a supplied conversion and enumerates them by
 * converting each entry back. Entries that convert back to null are deleted from the list during
 * enumeration. The add and remove methods and MoveNext share one list and one position counter.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Utilities
{
	internal class SelfCleanableEnumerator<S, W> : IEnumerator<S>
		where S : class
	{
		private readonly List<W> list;

		private readonly System.Func<W, S> strongReferenceFunc;

		private readonly System.Func<S, W> weakReferenceFunc;

		private readonly System.Func<S, W, bool> matchFunc;

		/// <summary>
		/// Index of the next entry MoveNext checks; Reset sets it back to zero.
		/// </summary>
		private int counter = 0;

		internal SelfCleanableEnumerator(
			System.Func<W, S> strongReferenceFunc,
			System.Func<S, W> weakReferenceFunc,
			System.Func<S, W, bool> matchFunc
		)
		{
			this.list = new List<W>();
			this.strongReferenceFunc = strongReferenceFunc;
			this.weakReferenceFunc = weakReferenceFunc;
			this.matchFunc = matchFunc;
		}

		public void Add(S element) => this.list.Add(this.weakReferenceFunc(element));

		public void Add(IEnumerable<S> source)
		{
			foreach (S element in source)
			{
				this.list.Add(this.weakReferenceFunc(element));
			}
		}

		public void RemoveFirst(S element)
		{
			// Only the first entry that matchFunc pairs with element is removed.
			this.list.Remove(this.list.FirstOrDefault(weak => this.matchFunc(element, weak)));
		}

		public void RemoveLast(S element)
		{
			this.list.Remove(this.list.LastOrDefault(weak => this.matchFunc(element, weak)));
		}

		internal void RemoveAll(S element) => this.list.RemoveAll(weak => this.matchFunc(element, weak));

		public void Clear() => this.list.Clear();

		/// <summary>
		/// An enumerator of its own over the same list, so that passes at once don't share a position.
		/// </summary>
		internal SelfCleanableEnumerator<S, W> Clone() => (SelfCleanableEnumerator<S, W>)this.MemberwiseClone();

		public S Current { get; private set; }

		public void Dispose()
		{
		}

		object IEnumerator.Current => this.Current;

		public bool MoveNext()
		{
			// A null conversion removes the entry instead of advancing. With [a, dead, b] and
			// counter 1, dead is removed, b shifts to index 1 and is returned, and counter becomes
			// 2.
			for (; this.counter < list.Count; this.list.RemoveAt(this.counter))
			{
				S element = this.strongReferenceFunc(this.list[this.counter]);
				if (element != null)
				{
					this.Current = element;
					this.counter++;
					return true;
				}
			}

			this.Current = null;
			return false;
		}

		public void Reset()
		{
			this.counter = 0;
			this.Current = null;
		}
	}
}
