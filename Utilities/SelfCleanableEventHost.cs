using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Utilities
{
	/// <summary>
	/// An event host that holds its classic and awaitable subscribers without keeping their targets alive.
	/// </summary>
	public class SelfCleanableEventHost<TEventArgs>
	{
		private readonly SelfCleanableCollection<Delegate, System.Func<Delegate>> subscribers =
			new SelfCleanableCollection<Delegate, System.Func<Delegate>>(
				weak => weak(),
				ToWeak,
				(strong, weak) => strong.Equals(weak()));

		public event EventHandler<TEventArgs> Event
		{
			add => this.Subscribe(value);
			remove => this.Unsubscribe(value);
		}

		public event System.Func<object, TEventArgs, Task> EventAsync
		{
			add => this.Subscribe(value);
			remove => this.Unsubscribe(value);
		}

		public void Raise(TEventArgs args) => this.Raise(this, args);

		/// <summary>
		/// Blocks until every awaitable handler's task completes; a fault comes out wrapped in an
		/// AggregateException.
		/// </summary>
		public void Raise(object sender, TEventArgs args) => this.RaiseAsync(sender, args).Wait();

		public Task RaiseAsync(TEventArgs args) => this.RaiseAsync(this, args);

		public Task RaiseAsync(object sender, TEventArgs args)
		{
			Delegate[] handlers;
			// The snapshot is taken under the lock because enumerating prunes the list. Handlers
			// then run outside it and may subscribe or unsubscribe.
			lock (this.subscribers)
			{
				handlers = this.subscribers.ToArray();
			}

			var tasks = new List<Task>();
			foreach (Delegate handler in handlers)
			{
				if (handler is System.Func<object, TEventArgs, Task> awaitable)
				{
					// Each awaitable runs until its first await before the next handler starts.
					// Classic handlers run synchronously, in subscription order.
					tasks.Add(awaitable(sender, args));
				}
				else
				{
					((EventHandler<TEventArgs>)handler)(sender, args);
				}
			}

			return Task.WhenAll(tasks);
		}

		private void Subscribe(Delegate handler)
		{
			lock (this.subscribers)
			{
				// A multicast delegate is split so each target is held and removed on its own.
				this.subscribers.Add(handler.GetInvocationList());
			}
		}

		private void Unsubscribe(Delegate handler)
		{
			lock (this.subscribers)
			{
				foreach (Delegate element in handler.GetInvocationList())
				{
					// RemoveLast mirrors delegate removal, which drops the most recent matching
					// subscription.
					this.subscribers.RemoveLast(element);
				}
			}
		}

		/// <summary>
		/// A static method, and a lambda whose closure only this host holds, are kept as they are;
		/// any other target is held weakly and the delegate is rebuilt on it while it lives.
		/// </summary>
		private static System.Func<Delegate> ToWeak(Delegate handler)
		{
			object target = handler.Target;
			if (target != null && !target.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false))
			{
				var weakTarget = new WeakReference<object>(target);
				Type type = handler.GetType();
				MethodInfo method = handler.Method;
				// Each read rebuilds the delegate, giving a new one equal to the original.
				return () => weakTarget.TryGetTarget(out object alive) ? Delegate.CreateDelegate(type, alive, method) : null;
			}

			return () => handler;
		}
	}
}
