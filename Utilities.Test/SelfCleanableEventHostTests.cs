/*
 * Exercises SelfCleanableEventHost<T> through MSTest, comparing it where useful with EventHost<T>,
 * which wraps an ordinary C# field-like event so both can be driven the same way. Handlers go in
 * through Event as EventHandler<T> or through EventAsync as Func<object, T, Task>, and are
 * triggered with Raise or RaiseAsync, with or without an explicit sender. CallBackRecorder
 * instances write each call into lists owned by the test, so the assertions can check count,
 * order, arguments and senders. Static handlers share a counter and a sequence list that TestInit
 * resets before every test. The concurrency tests drive subscribe, unsubscribe and raise from many
 * async operations inside a Nito AsyncContext.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Utilities;
using Utilities.Test;

namespace Utilities.Test
{
    /// <summary>
    /// Test class for <see cref="SelfCleanableEventHost{T}"/>
    /// </summary>
    [TestClass]
    public class SelfCleanableEventHostTests
    {
        #region Support types

        /// <summary>
        /// Replicates a <see cref="SelfCleanableEventHost{TEventArgs}"/> using native events instead
        /// </summary>
        /// <typeparam name="TEventArgs">The type of event arguments expected by the subscribers</typeparam>
        private class EventHost<TEventArgs>
        {
            /// <summary>
            /// Field-like event; it holds null until the first handler is added and returns to null
            /// when the last one is removed.
            /// </summary>
            public event EventHandler<TEventArgs> Event;

            /// <summary>
            /// Invokes every handler in its invocation list in subscription order, passing this
            /// host as the sender.
            /// </summary>
            public void Raise(TEventArgs args)
            {
                // With no handlers the delegate is null and invoking it would throw
                // NullReferenceException, so raising an event with no handlers does nothing.
                if (Event != null)
                    Event(this, args);
            }
        }

        /// <summary>
        /// A class capable of recordering invokations of <see cref="SelfCleanableEventHost{TEventArgs}"/>
        /// subscriptions by storing specified <paramref name="recorderArgument">arguments</paramref> and
        /// references to <paramref name="recorderCallback">itselfs</paramref>
        /// </summary>
        private class CallBackRecorder
        {
            /// <summary>
            /// The list of instances of the <see cref="CallBackRecorder"/> that the invocations
            /// will be recorded to
            /// </summary>
            readonly List<CallBackRecorder> _recorderCallback;
            /// <summary>
            /// The list for the arguments to the <see cref="Handler(object, int)"/> that the invocations will be 
            /// recorded to
            /// </summary>
            readonly List<int> _recorderArgument;
            /// <summary>
            /// The list for <see cref="Handler(object, int)"/> senders
            /// </summary>
            readonly List<object> _recorderSender;
            
            /// <summary>
            /// Creates <see cref="CallBackRecorder"/> for all reocrders specified
            /// </summary>
            /// <param name="recorderCallback">The list of instances of the <see cref="CallBackRecorder"/> that the invocations
            /// will be recorded to</param>
            /// <param name="recorderArgument">The list for the arguments to the
            /// <see cref="Handler(object, int)"/> that the invocations will be recorded to</param>
            /// <param name="recorderSender">The list for <see cref="Handler(object, int)"/> senders
            /// </param>
            public CallBackRecorder(List<CallBackRecorder> recorderCallback, 
                List<int> recorderArgument = null, 
                List<object> recorderSender = null)
            {
                // Any of the three lists may be null; a null list just turns off that kind of
                // record, so one recorder class serves tests that check only instances, only
                // arguments or only senders.
                _recorderCallback = recorderCallback;
                _recorderArgument = recorderArgument;
                _recorderSender = recorderSender;
            }
            
            /// <summary>
            /// The method that can be subscribed as a normal, non-awaitable handler
            /// </summary>
            /// <param name="sender">The sender of the event specified in the invocation</param>
            /// <param name="args">The events arguments of the invocation</param>
            public void Handler(object sender, int args)
            {
                // The Task is discarded. HandlerAsync does all its recording before returning
                // Task.CompletedTask, so every record already exists when Handler returns.
                HandlerAsync(sender, args);
            }

            /// <summary>
            /// The method that can be subscribed as an awaitable handler
            /// </summary>
            /// <param name="sender">The sender of the event specified in the invocation</param>
            /// <param name="args">The events arguments of the invocation</param>
            public Task HandlerAsync(object sender, int args)
            {
                // Locks on this recorder instance, which serializes concurrent calls into the same
                // recorder. The lists themselves are owned by the test and may be shared between
                // recorders.
                lock (this)
                {
                    //Record the calling instance, passed arguments and the sender of the activation
                    if (_recorderCallback != null)
                        _recorderCallback.Add(this);
                    if (_recorderArgument != null)
                        _recorderArgument.Add(args);
                    if (_recorderSender != null)
                        _recorderSender.Add(sender);

                    // An already completed task, so a host that awaits or waits on it continues
                    // without delay.
                    return Task.CompletedTask;
                }
            }

            /// <summary>
            /// A private method that can be used for subscription purposes
            /// and test that event hosts still work with calling back on
            /// handlers that are non-public.
            /// </summary>
            /// <param name="sender">The sender of the event specified in the invocation</param>
            /// <param name="args">The events arguments of the invocation</param>
            void PrivateHandler(object sender, int args) => PrivateHandlerAsync(sender, args).Wait();

            /// <summary>
            /// A private awaitable method that can be used for subscription purposes
            /// and test that event hosts still work with calling back on
            /// handlers that are non-public.
            /// </summary>
            /// <param name="sender">The sender of the event specified in the invocation</param>
            /// <param name="args">The events arguments of the invocation</param>
            private Task PrivateHandlerAsync(object sender, int args)
            {
                // Records in the same way as HandlerAsync, but can only be reached through a
                // delegate created inside the class. The host must therefore invoke a private
                // method of the target for these records to appear.
                if (_recorderCallback != null)
                    _recorderCallback.Add(this);
                if (_recorderArgument != null)
                    _recorderArgument.Add(args);
                if (_recorderSender != null)
                    _recorderSender.Add(sender);

                return Task.CompletedTask;
            }

            /// <summary>
            /// Subscribes to the <paramref name="eventHost"/> with a non-public, private method
            /// </summary>
            /// <param name="eventHost">The event host to be subscribed with a private method</param>
            public void SubscribePrivate(
                SelfCleanableEventHost<int> eventHost) =>
                eventHost.Event += PrivateHandler;

            /// <summary>
            /// Subscribes to the <paramref name="eventHost"/> with a non-public, private method
            /// </summary>
            /// <param name="eventHost">The event host to be subscribed with a private method</param>
            public void SubscribePrivateAsync(
                SelfCleanableEventHost<int> eventHost) =>
                eventHost.EventAsync += PrivateHandlerAsync;
        }

        #endregion

        /// <summary>
        /// Shared by _subscriber1 and _subscriber2. TestInit replaces it before each test, so its
        /// contents come only from the current test.
        /// </summary>
        List<int> _argumentRecorder;//records arguments on which the instances of CallBackRecorder are called

        /// <summary>
        /// Built with no instance list, so only the arguments it receives are recorded. TestInit
        /// recreates it for every test.
        /// </summary>
        CallBackRecorder _subscriber1;//created in the TestInit
        /// <summary>
        /// Second recorder writing into the same _argumentRecorder. Entries from the two
        /// subscribers can be told apart only by position.
        /// </summary>
        CallBackRecorder _subscriber2;//created in the TestInit

        /// <summary>
        /// Static, so it outlives a single test. StaticHandlerAsync appends the counter value after
        /// incrementing it, which makes the first static call of a test record 1 and the second
        /// record 2.
        /// </summary>
        static List<int> _sequenceRecorder = new List<int>();//records the order in which call back was performed
        /// <summary>
        /// Incremented once per static handler call. The static tests read differences of this
        /// value rather than its absolute value.
        /// </summary>
        static int _staticCouter = 0;

        /// <summary>
        /// Runs before each test method, so every test starts with fresh recorders and cleared
        /// static state.
        /// </summary>
        [TestInitialize]
        public void TestInit()
        {
            _argumentRecorder = new List<int>();
            _subscriber1 = new CallBackRecorder(null, _argumentRecorder);
            _subscriber2 = new CallBackRecorder(null, _argumentRecorder);
            // The static counter and sequence list persist between tests. Resetting them here is
            // what lets the order tests expect the values 1 and 2 from the static handlers.
            _staticCouter = 0;
            _sequenceRecorder.Clear();
        }

        #region Basic invokations

        /// <summary>
        /// Mixes Event and EventAsync subscriptions on one host. The expected order 1, 2, 3 shows
        /// that Raise calls both kinds in one overall subscription order rather than grouping them
        /// by kind.
        /// </summary>
        [TestMethod]
        public void CallsBack_AllFuncAndHandlerSubscribers_InTheOrderOfSubscription()
        {
            var recorderCallback = new List<CallBackRecorder>();
            var evnt = new SelfCleanableEventHost<int>();
            var subscriber1 = new CallBackRecorder(recorderCallback);
            var subscriber2 = new CallBackRecorder(recorderCallback);
            var subscriber3 = new CallBackRecorder(recorderCallback);

            evnt.Event += subscriber1.Handler;
            evnt.EventAsync += subscriber2.HandlerAsync;
            evnt.Event += subscriber3.Handler;

            evnt.Raise(0);

            Assert.AreEqual(3, recorderCallback.Count);
            Assert.AreSame(subscriber1, recorderCallback[0]);
            Assert.AreSame(subscriber2, recorderCallback[1]);
            Assert.AreSame(subscriber3, recorderCallback[2]);
        }
        
        #endregion

        #region Awaiting For Async subscribers to finish

        /// <summary>
        /// Each async subscriber increments its counter only in a continuation that runs after a
        /// 100 ms delay. The sum can only reach 4 (three async subscribers plus one sync one) if
        /// the synchronous Raise blocked until those tasks finished.
        /// </summary>
        [TestMethod]
        public void OnRaise_WaitsFor_AllAsyncSubscribers()
        {
            var evnt = new SelfCleanableEventHost<int>();

            int called1, called2, called3, called4;
            called1 = called2 = called3 = called4 = 0;

            // The lambda returns as soon as the delay is started. The increment happens later on a
            // continuation, so it is not done when the delegate first hands back its Task.
            Func<object, int, Task> subscriber1 = async (s, e) => await Task.Delay(100).ContinueWith(_ => called1++);
            Func<object, int, Task> subscriber2 = async (s, e) => await Task.Delay(100).ContinueWith(_ => called2++);
            Func<object, int, Task> subscriber3 = async (s, e) => await Task.Delay(100).ContinueWith(_ => called3++);
            EventHandler<int> subscriber4 = (s, e) => called4++;

            evnt.EventAsync += subscriber1;
            evnt.EventAsync += subscriber2;
            evnt.EventAsync += subscriber3;
            evnt.Event += subscriber4;

            var expected = 4;

            // Raise has no Task to await, so the counters read on the next line reflect only what
            // finished before Raise returned.
            evnt.Raise(0);

            var actual = called1 + called2 + called3 + called4;

            Assert.AreEqual(expected, actual);
        }
        
        /// <summary>
        /// Same check as the previous test, but through the overload that takes an explicit sender.
        /// </summary>
        [TestMethod]
        public void OnRaise_WithSender_WaitsFor_AllAsyncSubscribers()
        {
            var evnt = new SelfCleanableEventHost<int>();

            int called1, called2, called3, called4;
            called1 = called2 = called3 = called4 = 0;

            Func<object, int, Task> subscriber1 = async (s, e) => await Task.Delay(100).ContinueWith(_ => called1++);
            Func<object, int, Task> subscriber2 = async (s, e) => await Task.Delay(100).ContinueWith(_ => called2++);
            Func<object, int, Task> subscriber3 = async (s, e) => await Task.Delay(100).ContinueWith(_ => called3++);
            EventHandler<int> subscriber4 = (s, e) => called4++;

            evnt.EventAsync += subscriber1;
            evnt.EventAsync += subscriber2;
            evnt.EventAsync += subscriber3;
            evnt.Event += subscriber4;

            var expected = 4;

            evnt.Raise(new object(), 0);

            var actual = called1 + called2 + called3 + called4;

            Assert.AreEqual(expected, actual);
        }

        /// <summary>
        /// The Timeout of 1000 ms makes the test fail if RaiseAsync itself blocks on the
        /// subscribers instead of returning a pending task.
        /// </summary>
        [TestMethod]
        [Timeout(1000)]
        public void OnRaiseAsync_NotAwaited_ReturnsInstantly_IfThereAre_AsyncLongLastingSubscribers()
        {
            var evnt = new SelfCleanableEventHost<int>();

            //Wait for explicitly issued signal
            var evnt2 = new ManualResetEvent(false);

            // Each subscriber parks a thread-pool thread in WaitOne. One Set on the
            // ManualResetEvent releases all three, because it stays signaled until it is reset.
            Func<object, int, Task> subscriber1 = async (s,e) => await Task.Run(() => evnt2.WaitOne());
            Func<object, int, Task> subscriber2 = async (s, e) => await Task.Run(() => evnt2.WaitOne());
            Func<object, int, Task> subscriber3 = async (s, e) => await Task.Run(() => evnt2.WaitOne());

            evnt.EventAsync += subscriber1;
            evnt.EventAsync += subscriber2;
            evnt.EventAsync += subscriber3;

            var raised = evnt.RaiseAsync(0);
            // Right after the call, all three subscribers are still blocked, so the returned task
            // must not be in any of the three final states.
            Assert.AreNotEqual(TaskStatus.RanToCompletion, raised.Status);
            Assert.AreNotEqual(TaskStatus.Canceled, raised.Status);
            Assert.AreNotEqual(TaskStatus.Faulted, raised.Status);

            //Stop waiting
            evnt2.Set();
            // After the signal, all subscriber tasks can finish, and the combined task must
            // complete within 500 ms.
            Assert.IsTrue(raised.Wait(500));
        }
        
        /// <summary>
        /// Uses one AutoResetEvent per subscriber, so each Set releases exactly one subscriber. The
        /// returned task must stay pending until the third one is released.
        /// </summary>
        [TestMethod]
        [Timeout(10000)]
        public void OnRaiseAsync_Returns_WhenAllTask_OfIndividualSubscribers_ReturnedTasks()
        {
            var evnt = new SelfCleanableEventHost<int>();

            //Wait for explicitly issued signal
            var evnt1 = new AutoResetEvent(false);
            var evnt2 = new AutoResetEvent(false);
            var evnt3 = new AutoResetEvent(false);

            Func<object, int, Task> subscriber1 = async (s, e) => await Task.Run(() => evnt1.WaitOne());
            Func<object, int, Task> subscriber2 = async (s, e) => await Task.Run(() => evnt2.WaitOne());
            Func<object, int, Task> subscriber3 = async (s, e) => await Task.Run(() => evnt3.WaitOne());

            evnt.EventAsync += subscriber1;
            evnt.EventAsync += subscriber2;
            evnt.EventAsync += subscriber3;

            var raised = evnt.RaiseAsync(0);
            // Wait(100) returns false after 100 ms if the task is still running. That is expected
            // here because no subscriber has been released yet.
            Assert.IsFalse(raised.Wait(100));//100 ms and not done yet
            evnt1.Set();

            // One of three subscribers is released. A task that completed when any subscriber
            // finished, rather than all of them, would pass this wait and fail the assertion.
            Assert.IsFalse(raised.Wait(100));//100 ms and not done yet
            evnt2.Set();

            // Two of three are released, so the task must still be pending.
            Assert.IsFalse(raised.Wait(100));//100 ms and not done yet
            evnt3.Set();

            //The result should arrive much faster, so have to be wait times out only if can't calculate
            raised.Wait();
        }
        
        /// <summary>
        /// Same staged release as the previous test, through the RaiseAsync overload that takes a
        /// sender.
        /// </summary>
        [TestMethod]
        [Timeout(10000)]
        public void OnRaiseAsync_WithSender_Returns_WhenAllTask_OfIndividualSubscribers_ReturnedTasks()
        {
            var evnt = new SelfCleanableEventHost<int>();

            //Wait for explicitly issued signal
            var evnt1 = new AutoResetEvent(false);
            var evnt2 = new AutoResetEvent(false);
            var evnt3 = new AutoResetEvent(false);

            Func<object, int, Task> subscriber1 = async (s, e) => await Task.Run(() => evnt1.WaitOne());
            Func<object, int, Task> subscriber2 = async (s, e) => await Task.Run(() => evnt2.WaitOne());
            Func<object, int, Task> subscriber3 = async (s, e) => await Task.Run(() => evnt3.WaitOne());

            evnt.EventAsync += subscriber1;
            evnt.EventAsync += subscriber2;
            evnt.EventAsync += subscriber3;

            // The sender object is only passed along here; its identity is checked in a separate
            // test.
            var raised = evnt.RaiseAsync(new object(), 0);
            Assert.IsFalse(raised.Wait(100));//100 ms and not done yet
            evnt1.Set();

            Assert.IsFalse(raised.Wait(100));//100 ms and not done yet
            evnt2.Set();

            Assert.IsFalse(raised.Wait(100));//100 ms and not done yet
            evnt3.Set();

            //The result should arrive much faster, so have to be wait times out only if can't calculate
            raised.Wait();
        }

        /// <summary>
        /// Checks only the status immediately after RaiseAsync returns, while every subscriber is
        /// still blocked in WaitOne.
        /// </summary>
        [TestMethod]
        public void OnRaiseAsync_WithSender_NotAwaited_ReturnsInstantly_IfThereAre_AsyncLongLastingSubscribers()
        {
            var evnt = new SelfCleanableEventHost<int>();

            //Wait for explicitly issued signal
            var evnt2 = new AutoResetEvent(false);

            Func<object, int, Task> subscriber1 = async (s, e) => await Task.Run(() => evnt2.WaitOne());
            Func<object, int, Task> subscriber2 = async (s, e) => await Task.Run(() => evnt2.WaitOne());
            Func<object, int, Task> subscriber3 = async (s, e) => await Task.Run(() => evnt2.WaitOne());

            evnt.EventAsync += subscriber1;
            evnt.EventAsync += subscriber2;
            evnt.EventAsync += subscriber3;

            var raised = evnt.RaiseAsync(new object(), 0);
            Assert.AreNotEqual(TaskStatus.RanToCompletion, raised.Status);
            Assert.AreNotEqual(TaskStatus.Canceled, raised.Status);
            Assert.AreNotEqual(TaskStatus.Faulted, raised.Status);

            //Stop waiting
            evnt2.Set();
        }

        /// <summary>
        /// Each subscriber compares the sender it receives with the object passed to RaiseAsync,
        /// using reference identity.
        /// </summary>
        [TestMethod]
        public void OnRaiseAsync_WithSender_PassesSender_ToHandler()
        {
            var evnt = new SelfCleanableEventHost<int>();

            //Wait for explicitly issued signal
            var evnt2 = new AutoResetEvent(false);

            var expected = new object();

            // The assertion runs inside the subscriber's task. A failure would fault that task
            // rather than the test thread, so the test relies on the host reporting it through
            // raised.
            Func<object, int, Task> subscriber1 = async (actual, e) => await Task.Run(() => Assert.AreSame(expected, actual));
            Func<object, int, Task> subscriber2 = async (actual, e) => await Task.Run(() => Assert.AreSame(expected, actual));
            Func<object, int, Task> subscriber3 = async (actual, e) => await Task.Run(() => Assert.AreSame(expected, actual));

            evnt.EventAsync += subscriber1;
            evnt.EventAsync += subscriber2;
            evnt.EventAsync += subscriber3;

            var raised = evnt.RaiseAsync(expected, 0);
            raised.Wait();
            Assert.AreEqual(TaskStatus.RanToCompletion, raised.Status);
        }

        #endregion

        #region Basic OnRaise

        #region to Async subscribers

        /// <summary>
        /// The same method group is added three times. Each += creates an equal but separate
        /// delegate, and each subscription must produce its own call.
        /// </summary>
        [TestMethod]
        public void OnRaiseAsync_CallsBack_SameSubscriber_AsManyTimesAsSubscribed()
        {
            //Preparation
            var evnt = new SelfCleanableEventHost<int>();
            var calledBack = new List<CallBackRecorder>();
            var subscriber = new CallBackRecorder(calledBack);

            evnt.EventAsync += subscriber.HandlerAsync;
            evnt.EventAsync += subscriber.HandlerAsync;
            evnt.EventAsync += subscriber.HandlerAsync;

            //Action: should call 3 times
            var raised = evnt.RaiseAsync(0);
            raised.Wait();
            Assert.AreEqual(TaskStatus.RanToCompletion, raised.Status);
            Assert.AreEqual(3, calledBack.Count);
            // All must be the same instance, which shows that duplicate subscriptions are not
            // collapsed into one.
            Assert.IsTrue(calledBack.All(el => el == subscriber));//And all of them are the same
        }

        /// <summary>
        /// Same duplicate-subscription check, through the RaiseAsync overload that takes a sender.
        /// </summary>
        [TestMethod]
        public void OnRaiseAsync_WithSender_CallsBack_SameSubscriber_AsManyTimesAsSubscribed()
        {
            //Preparation
            var evnt = new SelfCleanableEventHost<int>();
            var calledBack = new List<CallBackRecorder>();
            var subscriber = new CallBackRecorder(calledBack);

            evnt.EventAsync += subscriber.HandlerAsync;
            evnt.EventAsync += subscriber.HandlerAsync;
            evnt.EventAsync += subscriber.HandlerAsync;

            //Action: should call 3 times
            var raised = evnt.RaiseAsync(new object(), 0);
            raised.Wait();
            Assert.AreEqual(TaskStatus.RanToCompletion, raised.Status);
            Assert.AreEqual(3, calledBack.Count);
            Assert.IsTrue(calledBack.All(el => el == subscriber));//And all of them are the same
        }

        /// <summary>
        /// Each -= removes a single subscription. Two subscriptions of subscriber1 minus two
        /// removals leaves none, and subscriber2 keeps its three, for 3 calls in total.
        /// </summary>
        [TestMethod]
        public void OnRaiseAsync_DoesntCallBack_UnsubscribedInstances()
        {
            //Preparation
            var calledBack = new List<CallBackRecorder>();
            var evnt = new SelfCleanableEventHost<int>();
            var subscriber1 = new CallBackRecorder(calledBack);
            var subscriber2 = new CallBackRecorder(calledBack);

            evnt.EventAsync += subscriber1.HandlerAsync;
            evnt.EventAsync += subscriber1.HandlerAsync;
            evnt.EventAsync += subscriber2.HandlerAsync;
            evnt.EventAsync += subscriber2.HandlerAsync;
            evnt.EventAsync += subscriber2.HandlerAsync;

            evnt.EventAsync -= subscriber1.HandlerAsync;
            evnt.EventAsync -= subscriber1.HandlerAsync;

            //Action: should call 3 times for the remaining subscriber
            var raised = evnt.RaiseAsync(0);
            raised.Wait();
            Assert.AreEqual(TaskStatus.RanToCompletion, raised.Status);
            Assert.AreEqual(3, calledBack.Count);
            Assert.AreSame(subscriber2, calledBack[0]);
            Assert.AreSame(subscriber2, calledBack[1]);
            Assert.AreSame(subscriber2, calledBack[2]);
        }

        /// <summary>
        /// Same removal arithmetic as the previous test, through the overload that takes a sender.
        /// </summary>
        [TestMethod]
        public void OnRaiseAsync_WithhSender_DoesntCallBack_UnsubscribedInstances()
        {
            //Preparation
            var calledBack = new List<CallBackRecorder>();
            var evnt = new SelfCleanableEventHost<int>();
            var subscriber1 = new CallBackRecorder(calledBack);
            var subscriber2 = new CallBackRecorder(calledBack);

            evnt.EventAsync += subscriber1.HandlerAsync;
            evnt.EventAsync += subscriber1.HandlerAsync;
            evnt.EventAsync += subscriber2.HandlerAsync;
            evnt.EventAsync += subscriber2.HandlerAsync;
            evnt.EventAsync += subscriber2.HandlerAsync;

            evnt.EventAsync -= subscriber1.HandlerAsync;
            evnt.EventAsync -= subscriber1.HandlerAsync;

            //Action: should call 3 times for the remaining subscriber
            var raised = evnt.RaiseAsync(new object(), 0);
            raised.Wait();
            Assert.AreEqual(TaskStatus.RanToCompletion, raised.Status);
            Assert.AreEqual(3, calledBack.Count);
            Assert.AreSame(subscriber2, calledBack[0]);
            Assert.AreSame(subscriber2, calledBack[1]);
            Assert.AreSame(subscriber2, calledBack[2]);
        }

        /// <summary>
        /// Subscribes through a private async method of the recorder, then awaits the host
        /// directly. Exactly one record from subscriber1 proves the host invoked a non-public
        /// target.
        /// </summary>
        [TestMethod]
        public async Task OnRaiseAsync_CallsBack_SubscribedInstance_WithPrivateAwaitableCallback()
        {
            //Preparation
            var callBackRecorder = new List<CallBackRecorder>();
            var target = new SelfCleanableEventHost<int>();
            var subscriber1 = new CallBackRecorder(callBackRecorder);

            subscriber1.SubscribePrivateAsync(target);

            await target.RaiseAsync(0);
            Assert.AreEqual(1, callBackRecorder.Count);//expected to call back sibscriber 1 once
            Assert.AreSame(subscriber1, callBackRecorder[0]);//expected to call back sibscriber 1
        }

        /// <summary>
        /// The expected value is checked inside each subscriber, as in the sender test above.
        /// </summary>
        [TestMethod]
        public void OnRaiseAsync_CallsBack_Subscribers_WithSpecifiedEventData()
        {
            var evnt = new SelfCleanableEventHost<int>();

            //Wait for explicitly issued signal
            var evnt2 = new AutoResetEvent(false);

            var expected = 138;

            Func<object, int, Task> subscriber1 = async (s, actual) => await Task.Run(() => Assert.AreEqual(expected, actual));
            Func<object, int, Task> subscriber2 = async (s, actual) => await Task.Run(() => Assert.AreEqual(expected, actual));
            Func<object, int, Task> subscriber3 = async (s, actual) => await Task.Run(() => Assert.AreEqual(expected, actual));

            evnt.EventAsync += subscriber1;
            evnt.EventAsync += subscriber2;
            evnt.EventAsync += subscriber3;

            // Two arguments select the sender overload, so the first 138 is passed as a boxed
            // sender and the second is the event data the subscribers compare.
            var raised = evnt.RaiseAsync(expected, expected);
            raised.Wait();
            Assert.AreEqual(TaskStatus.RanToCompletion, raised.Status);
        }

        #endregion

        #region to Awaitable subscribers   

        /// <summary>
        /// Two synchronous subscribers must be called once each, in the order they were added.
        /// </summary>
        [TestMethod]
        public void OnRaise_CallsBack_AllAliveSubscribers_InTheOrderOfSubscription()
        {
            var calledBack = new List<CallBackRecorder>();
            var evnt = new SelfCleanableEventHost<int>();
            var subscriber1 = new CallBackRecorder(calledBack);
            var subscriber2 = new CallBackRecorder(calledBack);

            evnt.Event += subscriber1.Handler;
            evnt.Event += subscriber2.Handler;

            evnt.Raise(0);

            Assert.AreEqual(2, calledBack.Count);//expected to call back sibscribers to the event
            Assert.AreSame(subscriber1, calledBack[0]);//sibscriber 1 was subscribed first
            Assert.AreSame(subscriber2, calledBack[1]);//sibscriber 2 was subscribed second
        }

        /// <summary>
        /// Two subscriptions of subscriber1 followed by three of subscriber2 give five calls, in
        /// exactly that order.
        /// </summary>
        [TestMethod]
        public void OnRaise_CallsBack_SameSubscriber_AsManyTimesAsSubscribed()
        {
            var calledBack = new List<CallBackRecorder>();
            var evnt = new SelfCleanableEventHost<int>();
            var subscriber1 = new CallBackRecorder(calledBack);
            var subscriber2 = new CallBackRecorder(calledBack);

            evnt.Event += subscriber1.Handler;
            evnt.Event += subscriber1.Handler;
            evnt.Event += subscriber2.Handler;
            evnt.Event += subscriber2.Handler;
            evnt.Event += subscriber2.Handler;

            evnt.Raise(0);

            Assert.AreEqual(5, calledBack.Count);//expected to call back sibscribers to the event
            Assert.AreSame(subscriber1, calledBack[0]);
            Assert.AreSame(subscriber1, calledBack[1]);
            Assert.AreSame(subscriber2, calledBack[2]);
            Assert.AreSame(subscriber2, calledBack[3]);
            Assert.AreSame(subscriber2, calledBack[4]);
        }

        /// <summary>
        /// Removes both subscriptions of subscriber1. Only the three calls of subscriber2 remain.
        /// </summary>
        [TestMethod]
        public void OnRaise_DoesntCallBack_UnsubscribedInstances()
        {
            var calledBack = new List<CallBackRecorder>();
            var evnt = new SelfCleanableEventHost<int>();
            var subscriber1 = new CallBackRecorder(calledBack);
            var subscriber2 = new CallBackRecorder(calledBack);

            evnt.Event += subscriber1.Handler;
            evnt.Event += subscriber1.Handler;
            evnt.Event += subscriber2.Handler;
            evnt.Event += subscriber2.Handler;
            evnt.Event += subscriber2.Handler;

            evnt.Event -= subscriber1.Handler;
            evnt.Event -= subscriber1.Handler;

            evnt.Raise(0);

            Assert.AreEqual(3, calledBack.Count);//expected to call back sibscribers to the event
            Assert.AreSame(subscriber2, calledBack[0]);
            Assert.AreSame(subscriber2, calledBack[1]);
            Assert.AreSame(subscriber2, calledBack[2]);
        }

        /// <summary>
        /// One -= removes only one of the two subscriber1 entries: 5 - 1 = 4 calls. The remaining
        /// subscriber1 entry still runs first, ahead of the three subscriber2 entries.
        /// </summary>
        [TestMethod]
        public void OnRaise_CallsBack_SubscribedInstance_AsManyTimes_AsSubscribed()
        {
            var calledBack = new List<CallBackRecorder>();
            var evnt = new SelfCleanableEventHost<int>();
            var subscriber1 = new CallBackRecorder(calledBack);
            var subscriber2 = new CallBackRecorder(calledBack);

            evnt.Event += subscriber1.Handler;
            evnt.Event += subscriber1.Handler;
            evnt.Event += subscriber2.Handler;
            evnt.Event += subscriber2.Handler;
            evnt.Event += subscriber2.Handler;

            evnt.Event -= subscriber1.Handler;           

            evnt.Raise(0);

            Assert.AreEqual(4, calledBack.Count);//expected to call back sibscribers to the event
            Assert.AreSame(subscriber1, calledBack[0]);
            Assert.AreSame(subscriber2, calledBack[1]);
            Assert.AreSame(subscriber2, calledBack[2]);
            Assert.AreSame(subscriber2, calledBack[3]);
        }

        /// <summary>
        /// Synchronous counterpart of the private-callback test. SubscribePrivate wires
        /// PrivateHandler, which waits on the completed task of PrivateHandlerAsync.
        /// </summary>
        [TestMethod]
        public void OnRaise_CallsBack_SubscribedInstance_WithPrivateCallback()
        {
            //Preparation
            var calledBack = new List<CallBackRecorder>();
            var evnt = new SelfCleanableEventHost<int>();
            var subscriber1 = new CallBackRecorder(calledBack);
                        
            subscriber1.SubscribePrivate(evnt);           

            evnt.Raise(0);

            Assert.AreEqual(1, calledBack.Count);//expected to call back sibscriber 1 once
            Assert.AreSame(subscriber1, calledBack[0]);
        }

        /// <summary>
        /// Baseline with a plain event. Trace: [s1, s2], then removing s1 gives [s2]. The next two
        /// removals find nothing and change nothing. Adding s1 again gives [s2, s1], so s2 is
        /// recorded first.
        /// </summary>
        [TestMethod]
        public void NativeEvent_IfExcessivelyUnsibscribed_CallsBack_AsManyTimes_AsResibscribed()
        {
            var calledBack = new List<CallBackRecorder>();
            var evnt = new SelfCleanableEventHostTests.EventHost<int>();//test the native event restructuring issue
            var subscriber1 = new CallBackRecorder(calledBack);
            var subscriber2 = new CallBackRecorder(calledBack);

            evnt.Event += subscriber1.Handler;
            evnt.Event += subscriber2.Handler;

            evnt.Event -= subscriber1.Handler;
            evnt.Event -= subscriber1.Handler;
            evnt.Event -= subscriber1.Handler;

            evnt.Event += subscriber1.Handler;

            evnt.Raise(0);

            Assert.AreEqual(2, calledBack.Count);//expected to call back sibscribers to the event
            Assert.AreSame(subscriber2, calledBack[0]);
            Assert.AreSame(subscriber1, calledBack[1]);
        }

        /// <summary>
        /// The host must behave like the plain event. Trace: [s1, s1, s2, s2, s2]. Four removals of
        /// s1 take out two entries, and the other two change nothing, leaving [s2, s2, s2].
        /// Re-adding s1 gives [s2, s2, s2, s1], which is 4 calls with s1 last.
        /// </summary>
        [TestMethod]
        public void OnRaise_CallsBack_SubscribedInstance_AsManyTimes_AsReSubscribed_InCaseOfExcessiveUnsubscribeOperations()
        {
            var calledBack = new List<CallBackRecorder>();
            var evnt = new SelfCleanableEventHost<int>();//test the native event restructuring issue
            var subscriber1 = new CallBackRecorder(calledBack);
            var subscriber2 = new CallBackRecorder(calledBack);

            evnt.Event += subscriber1.Handler;
            evnt.Event += subscriber1.Handler;
            evnt.Event += subscriber2.Handler;
            evnt.Event += subscriber2.Handler;
            evnt.Event += subscriber2.Handler;

            evnt.Event -= subscriber1.Handler;
            evnt.Event -= subscriber1.Handler;
            evnt.Event -= subscriber1.Handler;
            evnt.Event -= subscriber1.Handler;

            evnt.Event += subscriber1.Handler;      
            
            evnt.Raise(0);

            Assert.AreEqual(4, calledBack.Count);//expected to call back sibscribers to the event
            Assert.AreSame(subscriber2, calledBack[0]);
            Assert.AreSame(subscriber2, calledBack[1]);
            Assert.AreSame(subscriber2, calledBack[2]);
            Assert.AreSame(subscriber1, calledBack[3]);
        }

        /// <summary>
        /// Two subscriptions and two raises give four records. The arguments arrive in raise order:
        /// 102, 102, then 101, 101.
        /// </summary>
        [TestMethod]
        public void OnRaise_CallsBack_Subscribers_WithSpecifiedEventData()
        {
            var calledBack = new List<CallBackRecorder>();
            var arguments = new List<int>();
            var evnt = new SelfCleanableEventHost<int>();
            var subscriber1 = new CallBackRecorder(calledBack, arguments);

            evnt.Event += subscriber1.Handler;
            evnt.Event += subscriber1.Handler;

            evnt.Raise(102);

            evnt.Raise(101);

            Assert.AreEqual(4, calledBack.Count);//expected to call back sibscribers to the event
            Assert.AreSame(subscriber1, calledBack[0]);
            Assert.AreSame(subscriber1, calledBack[1]);
            Assert.AreSame(subscriber1, calledBack[2]);
            Assert.AreSame(subscriber1, calledBack[3]);


            Assert.AreEqual(102, arguments[0]);
            Assert.AreEqual(102, arguments[1]);
            Assert.AreEqual(101, arguments[2]);
            Assert.AreEqual(101, arguments[3]);
        }

        /// <summary>
        /// Like the previous test, but the recorder also keeps senders. Each raise's sender must
        /// reach both subscriptions: sender1 twice, then sender2 twice.
        /// </summary>
        [TestMethod]
        public void OnRaise_CallsBack_Subscribers_WithSpecifiedAenderAndEventData()
        {
            var calledBack = new List<CallBackRecorder>();
            var arguments = new List<int>();
            var senders = new List<object>();
            var sender1 = "sender1";
            var sender2 = "sender2";
            var evnt = new SelfCleanableEventHost<int>();
            var subscriber1 = new CallBackRecorder(calledBack, arguments, senders);

            evnt.Event += subscriber1.Handler;
            evnt.Event += subscriber1.Handler;

            evnt.Raise(sender1,102);

            evnt.Raise(sender2,101);

            Assert.AreEqual(4, calledBack.Count);//expected to call back sibscribers to the event
            Assert.AreSame(subscriber1, calledBack[0]);
            Assert.AreSame(subscriber1, calledBack[1]);
            Assert.AreSame(subscriber1, calledBack[2]);
            Assert.AreSame(subscriber1, calledBack[3]);


            Assert.AreEqual(102, arguments[0]);
            Assert.AreEqual(102, arguments[1]);
            Assert.AreEqual(101, arguments[2]);
            Assert.AreEqual(101, arguments[3]);

            // The senders are strings, so AreEqual compares values. Because the references passed
            // in are the same, an identity check would give the same result here.
            Assert.AreEqual(sender1, senders[0]);
            Assert.AreEqual(sender1, senders[1]);
            Assert.AreEqual(sender2, senders[2]);
            Assert.AreEqual(sender2, senders[3]);
        }

        #region to testing methods and delegates

        /// <summary>
        /// Describes the intended self-cleaning behavior. After _subscriber2 loses its last strong
        /// reference and is collected, the second raise should reach only the lambda and
        /// _subscriber1. The expected values are 101 and 101, then 102, with the lambda counted
        /// twice.
        /// </summary>
        [TestMethod]
        [Ignore("Use the demo app vor checking this. Apparantly GC.Collect() here has no immediate effect.")]
        public void OnRaise_DoesntCallBack_DeadSubscribers_ClassMembers()
        {
            var evnt = new SelfCleanableEventHost<int>();

            int count = 0;//tracks how many times the lambda subscriber was called

            evnt.Event += (s, arg) => count ++;//a lambda is preserved in a GCHandle
            // _subscriber1 stays referenced by the test field throughout, so it must keep being
            // called.
            evnt.Event += _subscriber1.Handler;
            evnt.Event += _subscriber2.Handler;

            evnt.Raise(101);//the argument has been recorded by both subscribers

            //The second subscriber is unsubscribed from non-owning class
            RemoveSubscriber(_subscriber2);

            // A second collection after RemoveSubscriber has already collected once.
            GC.Collect();

            evnt.Raise(102);//only the subscriber that is still alive records the argument

            //Check that the released subscriber is no longer called back while the other one still is
            Assert.AreEqual(3, _argumentRecorder.Count);
            Assert.AreEqual(101, _argumentRecorder[0]);
            Assert.AreEqual(101, _argumentRecorder[1]);
            Assert.AreEqual(102, _argumentRecorder[2]);
            Assert.AreEqual(2, count);
        }

        /// <summary>
        /// Releases the reference this class holds to the <paramref name="subscriber"/> and explicitly calls the Garbage Collector
        /// </summary>
        /// <param name="subscriber">the subscriber to release</param>
        void RemoveSubscriber(CallBackRecorder subscriber)
        {
            // Compares by reference and clears only the matching field. If neither field matches,
            // nothing is cleared and only the collection runs.
            if (subscriber == _subscriber1)
            {
                _subscriber1 = null;
            }
            else if (subscriber == _subscriber2)
            {
                _subscriber2 = null;
            }

            GC.Collect();
        }
        

        /// <summary>
        /// Same expectation as the previous test, but the dropped recorder is held only by a local
        /// variable instead of a field.
        /// </summary>
        [TestMethod]
        [Ignore("Use the demo app vor checking this. Apparantly GC.Collect() here has no immediate effect.")]
        public void OnRaise_DoesntCallBack_DeadSubscribers_LocalInstances()
        {
            var argumentRecorder = new List<int>();
            var evnt = new SelfCleanableEventHost<int>();
            int count = 0; //tracks how many times the lambda subscriber was called

            EventHandler<int> nonOwningRecipient = (s, arg) => count++;//a lambda is preserved in a GCHandle nonOwningRecipient
            evnt.Event += nonOwningRecipient;

            CallBackRecorder owningRecipient1 = new CallBackRecorder(null, argumentRecorder);
            CallBackRecorder owningRecipient2 = new CallBackRecorder(null, argumentRecorder);

            evnt.Event += owningRecipient1.Handler;
            evnt.Event += owningRecipient2.Handler;

            evnt.Raise(101);

            // Clearing the local removes the test's only visible reference to the second recorder.
            // The assertions below expect the host not to keep it alive.
            owningRecipient2 = null;//the instance the local variable pointed to becomes eligible for garbage collection
            GC.Collect();

            evnt.Raise(102);
            //Check that the released subscriber is no longer called back while the other one still is
            Assert.AreEqual(3, argumentRecorder.Count);
            Assert.AreEqual(101, argumentRecorder[0]);
            Assert.AreEqual(101, argumentRecorder[1]);
            Assert.AreEqual(102, argumentRecorder[2]);
            Assert.AreEqual(2, count);
        }

        
        /// <summary>
        /// Static handlers have no target instance. The counter difference must be 1 while
        /// StaticHandler is subscribed and 0 after it is removed.
        /// </summary>
        [TestMethod]
        public void OnRaise_CallsBack_StaticMethods()
        {
            var evnt = new SelfCleanableEventHost<int>();

            int count1;
            int count2;

            // The counter is read just before and just after each raise, so the check does not
            // depend on its starting value.
            evnt.Event += StaticHandler;
            count1 = _staticCouter;
            evnt.Raise(0);
            count2 = _staticCouter;
            Assert.AreEqual(1, count2 - count1);

            evnt.Event -= StaticHandler;

            count1 = _staticCouter;
            evnt.Raise(0);
            count2 = _staticCouter;
            Assert.AreEqual(0, count2 - count1);
        }

        
        /// <summary>
        /// Subscribes a static async handler and raises it with the synchronous Raise, showing that
        /// Raise also calls EventAsync subscribers. After -=, RaiseAsync must not call it.
        /// </summary>
        [TestMethod]
        public void OnRaiseAsync_CallsBack_StaticMethods()
        {
            var evnt = new SelfCleanableEventHost<int>();

            int count1;
            int count2;

            evnt.EventAsync += StaticHandlerAsync;
            count1 = _staticCouter;
            evnt.Raise(0);
            count2 = _staticCouter;
            Assert.AreEqual(1, count2 - count1);

            evnt.EventAsync -= StaticHandlerAsync;

            count1 = _staticCouter;
            evnt.RaiseAsync(0).Wait();
            count2 = _staticCouter;
            Assert.AreEqual(0, count2 - count1);
        }

        /// <summary>
        /// The wait cannot block, because StaticHandlerAsync does its work before returning an
        /// already completed task.
        /// </summary>
        static void StaticHandler(object sender, int args) => StaticHandlerAsync(sender, args).Wait();
        static Task StaticHandlerAsync(object sender, int args)
        {
            // Increments first and records afterwards, so the recorded value is the handler's
            // 1-based call number within the test.
            _staticCouter++;
            _sequenceRecorder.Add(_staticCouter);

            return Task.CompletedTask;
        }

        #endregion
        
        /// <summary>
        /// Static and lambda handlers are interleaved. Expected sequence: StaticHandler records 1,
        /// the first lambda 111, StaticHandler 2, the second lambda 112.
        /// </summary>
        [TestMethod]
        public void OnRaise_CallsBack_StaticMethodsAndNonStaticMethods_InOrderOfSubscription()
        {
            var evnt = new SelfCleanableEventHost<int>();

            evnt.Event += StaticHandler;
            evnt.Event += (s, e) => _sequenceRecorder.Add(111);
            evnt.Event += StaticHandler;
            evnt.Event += (s, e) => _sequenceRecorder.Add(112);

            evnt.Raise(101);

            Assert.AreEqual(4, _sequenceRecorder.Count);
            Assert.AreEqual(1, _sequenceRecorder[0]);
            Assert.AreEqual(111, _sequenceRecorder[1]);
            Assert.AreEqual(2, _sequenceRecorder[2]);
            Assert.AreEqual(112, _sequenceRecorder[3]);
        }

        
        /// <summary>
        /// Two StaticHandler subscriptions, then one removal. The result 1, 111, 112 shows that the
        /// later StaticHandler entry was removed; removing the first would have given 111, 1, 112.
        /// </summary>
        [TestMethod]
        public void OnRaise_CallsBack_StaticMethodsAndNonStaticMethods_InOrderOfSubscription_ExceptUnsibscribed_StaticHandler()
        {
            var evnt = new SelfCleanableEventHost<int>();

            evnt.Event += StaticHandler;
            evnt.Event += (s, e) => _sequenceRecorder.Add(111);
            evnt.Event += StaticHandler;
            evnt.Event += (s, e) => _sequenceRecorder.Add(112);
            evnt.Event -= StaticHandler;

            evnt.Raise(101);

            Assert.AreEqual(3, _sequenceRecorder.Count);
            Assert.AreEqual(1, _sequenceRecorder[0]);
            Assert.AreEqual(111, _sequenceRecorder[1]);
            Assert.AreEqual(112, _sequenceRecorder[2]);
        }

        
        /// <summary>
        /// Plain-event baseline for the previous test. A delegate -= removes the last matching
        /// entry, which gives the same 1, 111, 112.
        /// </summary>
        [TestMethod]
        public void NativeEvent_CallsBack_StaticMethodsAndNonStaticMethods_InOrderOfSubscription_ExceptUnsibscribed_StaticHandler()
        {
            lock (this)//interacting with the native event
            {
                var evnt = new SelfCleanableEventHostTests.EventHost<int>();

                evnt.Event += StaticHandler;
                evnt.Event += (s, e) => _sequenceRecorder.Add(111);
                evnt.Event += StaticHandler;
                evnt.Event += (s, e) => _sequenceRecorder.Add(112);
                evnt.Event -= StaticHandler;

                evnt.Raise(101);

                Assert.AreEqual(3, _sequenceRecorder.Count);
                Assert.AreEqual(1, _sequenceRecorder[0]);
                Assert.AreEqual(111, _sequenceRecorder[1]);
                Assert.AreEqual(112, _sequenceRecorder[2]);
            }
        }

        
        /// <summary>
        /// List [n, S, n, S]. Removing n takes out only its last occurrence, leaving [n, S, S],
        /// which records 111 and then the static calls 1 and 2.
        /// </summary>
        [TestMethod]
        public void OnRaise_CallsBack_StaticMethodsAndNonStaticMethods_InOrderOfSubscription_ExceptUnsibscribed_NonStaticHandler()
        {
            var evnt = new SelfCleanableEventHost<int>();

            // A single delegate instance is added twice and removed once, so equality here is both
            // by reference and by target and method.
            var nonStaticHandler = new EventHandler<int>((s, e) => _sequenceRecorder.Add(111));

            evnt.Event += nonStaticHandler;
            evnt.Event += StaticHandler;
            evnt.Event += nonStaticHandler;
            evnt.Event += StaticHandler;
            evnt.Event -= nonStaticHandler;//tests removing a list of handlers removing only one item

            evnt.Raise(101);

            Assert.AreEqual(3, _sequenceRecorder.Count);
            Assert.AreEqual(111, _sequenceRecorder[0]);
            Assert.AreEqual(1, _sequenceRecorder[1]);
            Assert.AreEqual(2, _sequenceRecorder[2]);
        }

        
        /// <summary>
        /// Plain-event baseline for the previous test; the expected sequence is the same 111, 1, 2.
        /// </summary>
        [TestMethod]
        public void NativeEvent_CallsBack_StaticMethodsAndNonStaticMethods_InOrderOfSubscription_ExceptUnsibscribed_NonStaticHandler()
        {
            lock (this)//interacting with the native event
            {
                var evnt = new SelfCleanableEventHostTests.EventHost<int>();

                var nonStaticHandler = new EventHandler<int>((s, e) => _sequenceRecorder.Add(111));

                evnt.Event += nonStaticHandler;
                evnt.Event += StaticHandler;
                evnt.Event += nonStaticHandler;
                evnt.Event += StaticHandler;
                evnt.Event -= nonStaticHandler;//tests removing a list of handlers removing only one item

                evnt.Raise(101);

                Assert.AreEqual(3, _sequenceRecorder.Count);
                Assert.AreEqual(111, _sequenceRecorder[0]);
                Assert.AreEqual(1, _sequenceRecorder[1]);
                Assert.AreEqual(2, _sequenceRecorder[2]);
            }
        }

        
        /// <summary>
        /// The recorders keep only senders. With the single-argument Raise, both subscribers must
        /// receive the host itself.
        /// </summary>
        [TestMethod]
        public void OnRaise_WithoutSender_UsesEventHost_AsSender()
        {
            //Prepare
            var senders = new List<object>();
            var evnt = new SelfCleanableEventHost<int>();
            var subscriber1 = new CallBackRecorder(null, null, senders);
            var subscriber2 = new CallBackRecorder(null, null, senders);

            evnt.Event += subscriber1.Handler;
            evnt.Event += subscriber2.Handler;

            evnt.Raise(0);

            Assert.AreEqual(2, senders.Count);
            Assert.AreSame(evnt, senders[0]);
            Assert.AreSame(evnt, senders[1]);
        }

        /// <summary>
        /// With an explicit sender, the host must pass that object through instead of itself; the
        /// test class instance serves as the sender.
        /// </summary>
        [TestMethod]
        public void OnRaise_WithSender_UsesSpecifiedInstance_AsSender()
        {
            //Prepare
            var senders = new List<object>();
            var evnt = new SelfCleanableEventHost<int>();
            var subscriber1 = new CallBackRecorder(null, null, senders);
            var subscriber2 = new CallBackRecorder(null, null, senders);

            evnt.Event += subscriber1.Handler;
            evnt.Event += subscriber2.Handler;

            evnt.Raise(this, 0);

            Assert.AreEqual(2, senders.Count);
            Assert.AreSame(this, senders[0]);
            Assert.AreSame(this, senders[1]);
        }

        
        /// <summary>
        /// One multicast delegate is added as a single subscription. Both of its elements must run,
        /// in the order of its invocation list.
        /// </summary>
        [TestMethod]
        public void OnRaise_CallsAllElements_OfMulticastHandler_InCorrectOrder()
        {
            var callBackRecorder = new List<CallBackRecorder>();
            var evnt = new SelfCleanableEventHost<int>();

            var subscriber1 = new CallBackRecorder(callBackRecorder);
            var subscriber2 = new CallBackRecorder(callBackRecorder);

            EventHandler<int> handler = subscriber1.Handler;
            EventHandler<int> nextHandler = subscriber2.Handler;

            // Delegate.Combine produces an invocation list of [handler, nextHandler]. The host
            // receives it as one delegate.
            var multicast = (EventHandler<int>)Delegate.Combine(handler, nextHandler);

            evnt.Event += multicast;

            evnt.Raise(0);

            Assert.AreEqual(2, callBackRecorder.Count);
            Assert.AreSame(subscriber1, callBackRecorder[0]);
            Assert.AreSame(subscriber2, callBackRecorder[1]);
        }

        
        /// <summary>
        /// Plain-event baseline: an event invokes every element of a combined delegate in list
        /// order.
        /// </summary>
        [TestMethod]
        public void NativeEvent_CallsAllElements_OfMulticastHandler()
        {
            var callBackRecorder = new List<CallBackRecorder>();
            var evnt = new SelfCleanableEventHostTests.EventHost<int>();
        

            var subscriber1 = new CallBackRecorder(callBackRecorder);
            var subscriber2 = new CallBackRecorder(callBackRecorder);

            EventHandler<int> handler = subscriber1.Handler;
            EventHandler<int> nextHandler = subscriber2.Handler;

            var multicast = (EventHandler<int>)Delegate.Combine(handler, nextHandler);

            evnt.Event += multicast;

            evnt.Raise(0);

            Assert.AreEqual(2, callBackRecorder.Count);
            Assert.AreSame(subscriber1, callBackRecorder[0]);
            Assert.AreSame(subscriber2, callBackRecorder[1]);
        }
        
        /// <summary>
        /// Adding and then removing the same multicast instance must remove both of its elements,
        /// leaving no calls.
        /// </summary>
        [TestMethod]
        public void OnUnsubscribing_MulticastHandler_RemovesAllElements_OfMulticastHandler()
        {
            var callBackRecorder = new List<CallBackRecorder>();
            var evnt = new SelfCleanableEventHost<int>();

            var subscriber1 = new CallBackRecorder(callBackRecorder);
            var subscriber2 = new CallBackRecorder(callBackRecorder);

            EventHandler<int> handler = subscriber1.Handler;
            EventHandler<int> nextHandler = subscriber2.Handler;

            var multicast = (EventHandler<int>)Delegate.Combine(handler, nextHandler);

            evnt.Event += multicast;

            evnt.Event -= multicast;//unsubscribe with a multicast delegate
            evnt.Raise(0);

            Assert.AreEqual(0, callBackRecorder.Count);
        }
        
        /// <summary>
        /// Subscribes a three-element multicast delegate, then removes one element using a fresh
        /// single delegate. The host must split the multicast so that the remaining two elements
        /// still run, in order.
        /// </summary>
        [TestMethod]
        public void Onfire_CallsAllElements_OfMulticastHandler_ExceptUnsubscribed()
        {
            var callBackRecorder = new List<CallBackRecorder>();
            var evnt = new SelfCleanableEventHost<int>();

            var subscriber1 = new CallBackRecorder(callBackRecorder);
            var subscriber2 = new CallBackRecorder(callBackRecorder);
            var subscriber3 = new CallBackRecorder(callBackRecorder);

            EventHandler<int> handler1 = subscriber1.Handler;
            EventHandler<int> handler2 = subscriber2.Handler;
            EventHandler<int> handler3 = subscriber3.Handler;

            // Invocation list [h1, h2, h3], built by nesting two Combine calls.
            var multicast = (EventHandler<int>)Delegate.Combine((EventHandler<int>)Delegate.Combine(handler1, handler2), handler3);

            evnt.Event += multicast;

            // subscriber1.Handler creates a new delegate. It matches h1 because delegate equality
            // compares target and method, not the delegate instance.
            evnt.Event -= subscriber1.Handler;//unsubscribe with an ordinary handler
            evnt.Raise(0);

            Assert.AreEqual(2, callBackRecorder.Count);
            Assert.AreSame(subscriber2, callBackRecorder[0]);//preserves order
            Assert.AreSame(subscriber3, callBackRecorder[1]);
        }
        
        /// <summary>
        /// Plain-event baseline: Delegate.Remove takes h1 out of [h1, h2, h3], leaving [h2, h3].
        /// </summary>
        [TestMethod]
        public void NativeEvent_CallsAllElements_OfMulticastHandler_ExceptUnsubscribed()
        {
            var callBackRecorder = new List<CallBackRecorder>();
            var evnt = new SelfCleanableEventHostTests.EventHost<int>();
        

            var subscriber1 = new CallBackRecorder(callBackRecorder);
            var subscriber2 = new CallBackRecorder(callBackRecorder);
            var subscriber3 = new CallBackRecorder(callBackRecorder);

            EventHandler<int> handler1 = subscriber1.Handler;
            EventHandler<int> handler2 = subscriber2.Handler;
            EventHandler<int> handler3 = subscriber3.Handler;

            var multicast = (EventHandler<int>)Delegate.Combine((EventHandler<int>)Delegate.Combine(handler1, handler2), handler3);

            evnt.Event += multicast;

            evnt.Event -= subscriber1.Handler;//unsubscribe with an ordinary handler
            evnt.Raise(0);

            Assert.AreEqual(2, callBackRecorder.Count);
            Assert.AreSame(subscriber2, callBackRecorder[0]);//preserves order
            Assert.AreSame(subscriber3, callBackRecorder[1]);
        }

        #endregion

        #endregion
        

        /// <summary>
        /// Test calls on the subscribers from within the subscriber
        /// </summary>
        /// <remarks>
        /// The test demonstratetes that no exception like:
        /// the lock is not owned by you
        /// is produced
        /// </remarks>
        [TestMethod]
        public void OnRaise_CallsAllNestedEventHandlers()
        {
            //prepare
            var callBackRecorder = new List<string>();


            // Trace: sub1 and sub2 each add A, which records subFromfunc, and B, which adds a
            // nested handler N and records invoked, giving [A1, B1, A2, B2]. The first raise
            // records 4 entries, and N1 and N2 added during it do not run. The second raise runs
            // [A1, B1, A2, B2, N1, N2] for 6 entries, while N3 and N4 wait for a later raise.
            var subFromfunc = "sub from func";
            var nestedInvoked = "Nested invoke";
            var invoked = "Invoke";

            //The used subscriber adds two different strings to the passed List<string>
            Action<SelfCleanableEventHost<int>> subber = h =>
            {
                // Subscribes to the same host from inside one of its own handlers while a raise is
                // in progress. The surrounding remarks say this must not throw a lock-ownership
                // exception.
                h.Event += (s,a) => 
                {
                    h.Event += (s1, a1) => callBackRecorder.Add(nestedInvoked);

                    callBackRecorder.Add(invoked);
                };
            };

            //To produce nested handlers the Func sub for all ongoing events
            Func<Action<SelfCleanableEventHost<int>>> factory = () =>
            {
                return h =>
                {
                    h.Event += (s, a) => callBackRecorder.Add(subFromfunc);

                    subber(h);
                };
            };

            // A fresh host, so only the handlers added by sub1 and sub2 are present.
            var evnt = new SelfCleanableEventHost<int>();

            //register second order sub
            var sub1 = factory();
            var sub2 = factory();

            //attach to event (attaching sub recursive mesthods dooes not call any event handlers)
            sub1(evnt);
            sub2(evnt);

            //Raise
            evnt.Raise(0);           

            //first result, both ongoing lambdas and third order sub handlers subscribed by second order subs in all ongoing handlers are executed
            Assert.AreEqual(4, callBackRecorder.Count);
            // Order follows subscription: sub1's pair of handlers, then sub2's pair.
            Assert.AreEqual(subFromfunc, callBackRecorder[0]);
            Assert.AreEqual(invoked, callBackRecorder[1]);
            Assert.AreEqual(subFromfunc, callBackRecorder[2]);
            Assert.AreEqual(invoked, callBackRecorder[3]);

            // Cleared so that the second raise's records can be counted on their own.
            callBackRecorder.Clear();

            //Raise again
            evnt.Raise(0);

            //second result, both ongoing lambdas, third order sub handlers and now last nested 
            //fourth handler layers are executed. 
            Assert.AreEqual(6, callBackRecorder.Count);
            // The first four entries repeat the first raise. The two nested handlers added during
            // that raise now run last, in the order they were added.
            Assert.AreEqual(subFromfunc, callBackRecorder[0]);
            Assert.AreEqual(invoked, callBackRecorder[1]);
            Assert.AreEqual(subFromfunc, callBackRecorder[2]);
            Assert.AreEqual(invoked, callBackRecorder[3]);
            Assert.AreEqual(nestedInvoked, callBackRecorder[4]);
            Assert.AreEqual(nestedInvoked, callBackRecorder[5]);
        }

        /// <summary>
        /// Plain-event baseline for the nested test. A raise invokes the delegate captured when it
        /// started, so handlers added during a raise run only on the next one, giving the same 4
        /// and 6 counts.
        /// </summary>
        [TestMethod]
        public void NativeEvent_CallsAllNestedEventHandlers()
        {
            //prepare
            var callBackRecorder = new List<string>();


            var subFromfunc = "sub from func";
            var nestedInvoked = "Nested invoke";
            var invoked = "Invoke";

            //The used subscriber adds two different strings to the passed List<string>
            Action<EventHost<int>> subber = h =>
            {
                h.Event += (s, a) =>
                {
                    h.Event += (s1, a1) => callBackRecorder.Add(nestedInvoked);

                    callBackRecorder.Add(invoked);
                };
            };

            //To produce nested handlers the Func sub for all ongoing events
            Func<Action<EventHost<int>>> factory = () =>
            {
                return h =>
                {
                    h.Event += (s, a) => callBackRecorder.Add(subFromfunc);

                    subber(h);
                };
            };

            // The native EventHost, so the same expected records hold for ordinary event
            // semantics.
            var evnt = new SelfCleanableEventHostTests.EventHost<int>();

            //register second order sub
            var sub1 = factory();
            var sub2 = factory();

            //attach to event (attaching sub recursive mesthods dooes not call any event handlers)
            sub1(evnt);
            sub2(evnt);

            //Raise
            evnt.Raise(0);

            //first result, both ongoing lambdas and third order sub handlers subscribed by second order subs in all ongoing handlers are executed
            Assert.AreEqual(4, callBackRecorder.Count);
            Assert.AreEqual(subFromfunc, callBackRecorder[0]);
            Assert.AreEqual(invoked, callBackRecorder[1]);
            Assert.AreEqual(subFromfunc, callBackRecorder[2]);
            Assert.AreEqual(invoked, callBackRecorder[3]);

            callBackRecorder.Clear();

            //Raise again
            evnt.Raise(0);

            //second result, both ongoing lambdas, third order sub handlers and now last nested 
            //fourth handler layers are executed. 
            Assert.AreEqual(6, callBackRecorder.Count);
            Assert.AreEqual(subFromfunc, callBackRecorder[0]);
            Assert.AreEqual(invoked, callBackRecorder[1]);
            Assert.AreEqual(subFromfunc, callBackRecorder[2]);
            Assert.AreEqual(invoked, callBackRecorder[3]);
            Assert.AreEqual(nestedInvoked, callBackRecorder[4]);
            Assert.AreEqual(nestedInvoked, callBackRecorder[5]);
        }

        #region Concurrency

        /// <summary>
        /// Ten rounds, each queuing 1600 subscribe/unsubscribe pairs and 1600 raises on one host.
        /// Random delays of 0 to 3 ms vary the interleaving from round to round.
        /// </summary>
        [TestMethod]
        public void Supports_Concurrent_Subscription_Unsubscription_Raise_InMultipleThreads()
        {
            var evnt = new SelfCleanableEventHost<string>();
            var random = new Random();

            for (int i = 0; i < 10; i++)
            {
                List<string> recorderSubscribing = new List<string>();
                List<string> recorderUnsubscribing = new List<string>();
                List<string> recorderInvoking = new List<string>();
                List<string> recorderTotal = new List<string>();
                List<string> recorderTotal2 = new List<string>();

                var invoked = 0;
                // Records the raiser's thread id that arrives as the event argument. invoked
                // counts calls, and the test later checks that it is above zero.
                var subscriber = new EventHandler<string>((s, a) => 
                {
                    lock (recorderInvoking)
                    {
                        recorderInvoking.Add(a);
                    }

                    invoked++;
                });

                // AsyncContext.Run returns only after the async void operations started inside it
                // have finished. This is why the recorder counts can be asserted right after it
                // returns.
                AsyncContext.Run(() =>
                {
                    
                    //Subscribe
                    var subber = new Action<SelfCleanableEventHost<string>>((async h =>
                    {
                        // Awaiting the continuation task makes each subber remove its handler only
                        // after it has added it. Across the many subbers, however, adds, removes
                        // and raises overlap freely.
                        await Task.Delay(random.Next(4))
                            .ContinueWith(_ =>
                            {
                                // The same delegate instance is added by every subber. At any
                                // moment the host may hold several equal subscriptions, and a
                                // raise calls each of them.
                                h.Event += subscriber;
                                var thread = Thread.CurrentThread.ManagedThreadId.ToString();

                                lock (recorderSubscribing)
                                {                               
                                    recorderSubscribing.Add(thread);
                                }
                                lock (recorderTotal)
                                {
                                    recorderTotal.Add(thread);
                                }
                            }, TaskScheduler.Current);


                      
                        await Task.Delay(random.Next(4))
                            .ContinueWith(_ =>
                            {
                                // Removes one subscription of the shared delegate. Over a whole
                                // round, every add is matched by one remove.
                                h.Event -= subscriber;
                                var thread = Thread.CurrentThread.ManagedThreadId.ToString();

                                lock (recorderUnsubscribing)
                                {
                                    recorderUnsubscribing.Add(thread);
                                }
                                lock (recorderTotal)
                                {
                                    recorderTotal.Add(thread);
                                }
                            }, TaskScheduler.Current);
                    }));

                    //Raise
                    var raiser = new Action<SelfCleanableEventHost<string>>((async h =>
                    {
                        // A raise is delayed by its own random amount, so it can land while
                        // anywhere from zero to many subscriptions are present.
                        await Task.Delay(random.Next(4))
                            .ContinueWith(_ =>
                            {
                                var thread = Thread.CurrentThread.ManagedThreadId.ToString();

                                h.Raise(thread);

                                lock (recorderTotal)
                                {
                                    recorderTotal.Add(thread);
                                }

                            }, TaskScheduler.Current);
                    }));

                    // Must match the 1600 expected by the count assertions below, because each
                    // loop pass starts exactly one subber and one raiser.
                    var count = 1600;

                    for (int j = 0; j < count; j++)
                    {
                        subber(evnt);
                        raiser(evnt);
                    }

                });

      

                //Asserts
                Assert.IsTrue(invoked > 0);

                // Each of the 1600 subbers records exactly once when subscribing, and again once
                // when unsubscribing.
                Assert.AreEqual(1600, recorderSubscribing.Count);
                //Expecting portions from different threads
                Assert.IsTrue(recorderSubscribing.Distinct().Any());

                Assert.AreEqual(1600, recorderUnsubscribing.Count);
                //Expecting portions from different threads
                Assert.IsTrue(recorderUnsubscribing.Distinct().Any());

                //Expecting portions from different threads
                Assert.IsTrue(recorderInvoking.Distinct().Any());
                //Expecting portions from different threads
                Assert.IsTrue(recorderTotal.Distinct().Any());
            }
        }


        /// <summary>
        /// Same load as the previous test, plus unSubscriber, which stays subscribed for the whole
        /// round. On each raise it calls subscriber directly and then removes one subscription of
        /// it from inside the raise. Removals therefore also come from within handlers running on
        /// the host, and some of a subber's own removals may find nothing left.
        /// </summary>
        [TestMethod]
        public void Supports_Concurrent_Raise_Subscription_Recursive_Unsubscription_InMultipleThreads()
        {
            // A single host is shared by all ten rounds. It is not recreated, so each round starts
            // with whatever subscriptions the previous round left.
            var evnt = new SelfCleanableEventHost<string>();
            var random = new Random();

            for (int i = 0; i < 10; i++)
            {
                List<string> recorderSubscribing = new List<string>();
                List<string> recorderUnsubscribing = new List<string>();
                List<string> recorderInvoking = new List<string>();
                List<string> recorderTotal = new List<string>();
                List<string> recorderTotal2 = new List<string>();

                var invoked = 0;
                // Same recording handler as before. It is also invoked directly by unSubscriber,
                // so invoked counts those direct calls too.
                var subscriber = new EventHandler<string>((s, a) =>
                {
                    lock (recorderInvoking)
                    {
                        recorderInvoking.Add(a);
                    }

                    invoked++;
                });

                var unSubscriber = new EventHandler<string>((s, a) => 
                { 
                    // Called directly, not through the host, so every raise that reaches
                    // unSubscriber adds a record even when no subscriber subscription is present.
                    subscriber.Invoke(s,a);
                    // Uses the captured host rather than the sender argument. The host is called
                    // from inside its own raise, and this removes one subscription of subscriber.
                    evnt.Event -= subscriber;
                });
                // Added before the async work starts, so it takes part in every raise of the
                // round.
                evnt.Event += unSubscriber;


                AsyncContext.Run(() =>
                {

                    //Subscribe
                    var subber = new Action<SelfCleanableEventHost<string>>((async h =>
                    {
                        await Task.Delay(random.Next(4))
                            .ContinueWith(_ =>
                            {
                                h.Event += subscriber;
                                var thread = Thread.CurrentThread.ManagedThreadId.ToString();

                                lock (recorderSubscribing)
                                {                               
                                    recorderSubscribing.Add(thread);
                                }
                                lock (recorderTotal)
                                {
                                    recorderTotal.Add(thread);
                                }
                            }, TaskScheduler.Current);



                        await Task.Delay(random.Next(4))
                            .ContinueWith(_ =>
                            {
                                h.Event -= subscriber;
                                var thread = Thread.CurrentThread.ManagedThreadId.ToString();

                                lock (recorderUnsubscribing)
                                {
                                    recorderUnsubscribing.Add(thread);
                                }
                                lock (recorderTotal)
                                {
                                    recorderTotal.Add(thread);
                                }
                            }, TaskScheduler.Current);
                    }));

                    //Raise
                    var raiser = new Action<SelfCleanableEventHost<string>>((async h =>
                    {
                        await Task.Delay(random.Next(4))
                            .ContinueWith(_ =>
                            {
                                var thread = Thread.CurrentThread.ManagedThreadId.ToString();

                                h.Raise(thread);

                                lock (recorderTotal)
                                {
                                    recorderTotal.Add(thread);
                                }

                            }, TaskScheduler.Current);
                    }));

                    var count = 1600;

                    for (int j = 0; j < count; j++)
                    {
                        subber(evnt);
                        raiser(evnt);
                    }

                });
                // Removed after the round has finished, so the next round's fresh unSubscriber is
                // not joined by this one.
                evnt.Event -= unSubscriber;

                

                //Asserts
                Assert.IsTrue(invoked > 0);

                // The subbers still record exactly 1600 subscriptions and 1600 unsubscriptions,
                // whatever unSubscriber removed in between.
                Assert.AreEqual(1600, recorderSubscribing.Count);
                //Expecting portions from different threads
                Assert.IsTrue(recorderSubscribing.Distinct().Any());

                Assert.AreEqual(1600, recorderUnsubscribing.Count);
                //Expecting portions from different threads
                Assert.IsTrue(recorderUnsubscribing.Distinct().Any());

                //Expecting portions from different threads
                Assert.IsTrue(recorderInvoking.Distinct().Any());
                //Expecting portions from different threads
                Assert.IsTrue(recorderTotal.Distinct().Any());
            }
        }
        #endregion
    }
}
