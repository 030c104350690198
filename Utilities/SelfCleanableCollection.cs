/*
 * Holds elements in a weak form W through delegates that convert between the strong form S and W
 * and match one against the other. All storage is left to SelfCleanableEnumerator. Enumeration
 * resets that shared enumerator and returns its Clone().
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Utilities
{
	public class SelfCleanableCollection<S, W> : IEnumerable<S>
		where S : class
	{
		private readonly SelfCleanableEnumerator<S, W> enumerator;

		public SelfCleanableCollection(
			System.Func<W, S> toStrong,
			System.Func<S, W> toWeak,
			System.Func<S, W, bool> match
		)
		{
			this.enumerator = new SelfCleanableEnumerator<S, W>(toStrong, toWeak, match);
		}

		public void Add(S element) => this.enumerator.Add(element);

		public void Add(IEnumerable<S> source) => this.enumerator.Add(source);

		public void RemoveFirst(S element) => this.enumerator.RemoveFirst(element);

		public void RemoveLast(S element) => this.enumerator.RemoveLast(element);

		public void RemoveAll(S element) => this.enumerator.RemoveAll(element);

		public void Clear() => this.enumerator.Clear();

		public IEnumerator<S> GetEnumerator()
		{
			this.enumerator.Reset();
			return this.enumerator.Clone();
		}

		IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
	}

	/// <summary>
	/// Holds each element by WeakReference&lt;T&gt;. A collected element converts to null and
	/// matches nothing, since match needs a live target that is the same reference.
	/// </summary>
	public class SelfCleanableCollection<T> : SelfCleanableCollection<T, WeakReference<T>>
		where T : class
	{
		public SelfCleanableCollection()
			: base(
				weak => weak.TryGetTarget(out T target) ? target : null,
				strong => new WeakReference<T>(strong),
				(strong, weak) => weak.TryGetTarget(out T target) && ReferenceEquals(strong, target))
		{
		}
	}
}
