/*
 * Drives MainViewModel's commands with two boxes, one added by each add command, and checks
 * through its StartCall and EndCall events when a call ends and which boxes it reached. TestInit
 * wires both events to reset events before any command runs. It then makes each box answer
 * StartResponse by sleeping briefly and setting its progress to its max count. Each test executes
 * a command and blocks in WaitForCall, so the assertions run only after EndCall has fired.
 */
using System.Linq;
using System.Threading;
using AwaitableEventDemo.ViewModels;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Utilities.Test
{
    /// <summary>
    /// The demo's jobs through its view models; each box answers as its BoxView's timer would.
    /// </summary>
    [TestClass]
    public class AwaitableEventDemoTests
    {
        private MainViewModel target;
        private ManualResetEventSlim startCall;
        private ManualResetEventSlim endCall;
        /// <summary>
        /// Snapshot of each box's Completeness, taken inside the EndCall handler so a test sees the
        /// state at the moment the call ended.
        /// </summary>
        private double[] completenessAtEndCall;

        [TestInitialize]
        public void TestInit()
        {
            target = new MainViewModel();
            startCall = new ManualResetEventSlim();
            endCall = new ManualResetEventSlim();
            // A ManualResetEventSlim stays set once signalled, so WaitForCall still sees an event
            // raised before it starts waiting.
            target.StartCall += (s, e) => startCall.Set();
            target.EndCall += (s, e) =>
            {
                completenessAtEndCall = target.Boxes.Select(box => box.Completeness).ToArray();
                endCall.Set();
            };
            target.AddBoxCommand.Execute(null);
            target.AddAsyncBoxCommand.Execute(null);
            foreach (var box in target.Boxes)
            {
                box.StartResponse += (s, e) =>
                {
                    // The sleep makes each answer take time, so a call that ended without waiting
                    // for its boxes would show Completeness below 1 in the snapshot.
                    Thread.Sleep(50);
                    box.ResponsePropgress = box.ResponseMaxCount;
                };
            }
        }

        private void WaitForCall()
        {
            // Both waits are bounded at 5000 ms, so a call that never starts or ends fails the
            // test instead of hanging it.
            Assert.IsTrue(startCall.Wait(5000));
            Assert.IsTrue(endCall.Wait(5000));
        }

        [TestMethod]
        public void CallEveryOne_EndsCall_AfterEveryBox_Completed()
        {
            target.CallEveryOneCommand.Execute(null);

            WaitForCall();
            // TestInit added two boxes, so two values of 1 show that both had completed when
            // EndCall fired.
            CollectionAssert.AreEqual(new[] { 1d, 1d }, completenessAtEndCall);
        }

        [TestMethod]
        public void CallEveryOneAsync_CompletesEveryBox()
        {
            // Signalled once per box's EndResponse; with two boxes it reaches zero only after both
            // have ended.
            var completed = new CountdownEvent(target.Boxes.Count);
            foreach (var box in target.Boxes)
            {
                box.EndResponse += (s, e) => completed.Signal();
            }

            target.CallEveryOneAsyncCommand.Execute(null);

            WaitForCall();
            Assert.IsTrue(completed.Wait(5000));
            Assert.IsTrue(target.Boxes.All(box => box.Completeness == 1));
        }

        [TestMethod]
        public void ClearAll_EmptiesBoxes_AndNextCall_ReachesNoRemovedBox()
        {
            var removed = target.Boxes.ToArray();
            var reached = 0;
            foreach (var box in removed)
            {
                box.StartResponse += (s, e) => Interlocked.Increment(ref reached);
            }

            target.ClearAllCommand.Execute(null);
            target.CallEveryOneCommand.Execute(null);

            WaitForCall();
            Assert.AreEqual(0, target.Boxes.Count);
            // With reached still 0, none of the cleared boxes got a StartResponse from the later
            // call.
            Assert.AreEqual(0, reached);
        }
    }
}
