/*
 * Checks that raising a SelfCleanableEventHost skips a subscriber whose object was collected,
 * while a lambda that only the host refers to still runs. The subscriptions are made in a separate
 * method, so no local in the test keeps the Subscriber alive through GC.Collect.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Utilities.Test
{
    [TestClass]
    public class SelfCleanableEventHostCollectedTests
    {
        private class Subscriber
        {
            private readonly List<string> calls;

            public Subscriber(List<string> calls)
            {
                this.calls = calls;
            }

            public void Handler(object sender, int args) => calls.Add("instance");
        }

        /// <summary>
        /// NoInlining keeps the new Subscriber's only reference in this frame, so it is unreachable
        /// once the method returns.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SubscribeUnreferenced(SelfCleanableEventHost<int> host, List<string> calls)
        {
            host.Event += new Subscriber(calls).Handler;
            host.Event += (s, e) => calls.Add("lambda");
        }

        [TestMethod]
        public void OnRaise_DropsCollectedSubscriber_AndKeepsLambdaHeldOnlyByHost()
        {
            var calls = new List<string>();
            var host = new SelfCleanableEventHost<int>();
            SubscribeUnreferenced(host, calls);

            GC.Collect();
            GC.WaitForPendingFinalizers();
            host.Raise(0);

            CollectionAssert.AreEqual(new[] { "lambda" }, calls);
        }
    }
}
