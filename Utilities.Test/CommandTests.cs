/*
 * Checks Command from the outside: the first constructor argument is the action Execute runs, the
 * optional second is the predicate behind CanExecute, and RaiseCanExecuteChanged fires
 * CanExecuteChanged. Each test builds a fresh Command, hooks a lambda that records calls,
 * arguments or the sender into locals, then calls one member and compares the recording with the
 * expected value.
 */
namespace Utilities.Test
{
    using Microsoft.VisualStudio.TestTools.UnitTesting;

    [TestClass]
    public class CommandTests
    {
        [TestMethod]
        public void RaiseCanExecuteChanged_Raises_CanExecuteChanged()
        {
            // A null action is enough because only the event path runs here.
            var target = new Command(null);
            var actual = 0;
            var expected = 1;

            target.CanExecuteChanged += (s, e) => actual++;

            target.RaiseCanExecuteChanged();

            Assert.AreEqual(expected, actual);
        }

        [TestMethod]
        public void CanExecuteChanged_Sender_IsThis()
        {
            var target = new Command(null);
            Command actual = null;
            var expected = target;

            // The cast lets the assertion compare the sender by reference with the constructed
            // command.
            target.CanExecuteChanged += (s, e) => actual = (Command)s;

            target.RaiseCanExecuteChanged();

            Assert.AreEqual(expected, actual);
        }

        [TestMethod]
        public void CanExecute_CallsPassed_OnCanExecuted()
        {
            var countCalled = 0;
            var expected = 1;
            // The predicate counts its own calls; the first call evaluates 0 > 0, returns false
            // and leaves countCalled at 1.
            var target = new Command(null, _ => countCalled++ > 0);

            target.CanExecute(null);

            Assert.AreEqual(expected, countCalled);
        }

        [TestMethod]
        public void CanExecute_Returns_WhatPassed_OnCanExecuted_Returns()
        {
            int count = 0;
            // Two calls trace the predicate: 0 > 0 gives false, then 1 > 0 gives true, so
            // CanExecute must return each fresh result rather than a fixed value.
            var target = new Command(null, _ => count++ > 0);
            var result = target.CanExecute(null);
            Assert.IsFalse(result);
            result = target.CanExecute(null);
            Assert.IsTrue(result);
        }

        [TestMethod]
        public void CanExecute_Passees_Parameter_To_OnCanExecuted()
        {
            object actual = null;
            var expected = new object();
            // The predicate stores its argument and returns true only when that argument is
            // non-null.
            var target = new Command(null, p => (actual = p) != null);

            target.CanExecute(expected);

            Assert.AreEqual(expected, actual);
        }

        [TestMethod]
        public void DefaultCanExecute_RetrunsTrue()
        {
            var expected = true;
            // With no predicate supplied, CanExecute is expected to return true.
            var target = new Command(null);

            var actual = target.CanExecute(null);

            Assert.AreEqual(expected, actual);
        }

        [TestMethod]
        public void Execute_CallsPassed_OnExecuted()
        {
            var actual = 0;
            var expected = 1;
            var target = new Command(_ => actual++);

            target.Execute(null);

            Assert.AreEqual(expected, actual);
        }

        [TestMethod]
        public void Execute_Passees_Parameter_To_OnExecuted()
        {
            object actual = null;
            var expected = new object();
            var target = new Command(p => actual = p);

            target.Execute(expected);

            Assert.AreEqual(expected, actual);
        }
    }
}
