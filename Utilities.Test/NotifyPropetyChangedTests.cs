/*
 * Checks NotifyPropetyChanged.SetProperty, which takes a field by reference, a new value and a
 * property name. The tests expect the field to take the new value for both string and int,
 * PropertyChanged to fire only when old and new values differ and only after the field is written,
 * and the event to carry the given name. Handlers record into locals that the asserts then read.
 */
namespace Utilities.Test
{
    using Microsoft.VisualStudio.TestTools.UnitTesting;

    [TestClass]
    public class NotifyPropetyChangedTests
    {
        [TestMethod]
        public void SetProperty_SetsStringValue_ToSpecifiedField()
        {
            var prop = new NotifyPropetyChanged();
            var expected = "fooo";
            var field = "foo";

            // The test's own method name is just an arbitrary property-name string.
            prop.SetProperty(ref field, expected, nameof(SetProperty_SetsStringValue_ToSpecifiedField));

            Assert.AreEqual(expected, field);
        }

        [TestMethod]
        public void SetProperty_SetsIntValue_ToSpecifiedField()
        {
            var prop = new NotifyPropetyChanged();
            var expected = 10;
            var field = 8;

            prop.SetProperty(ref field, expected, nameof(SetProperty_SetsIntValue_ToSpecifiedField));

            Assert.AreEqual(expected, field);
        }

        [TestMethod]
        public void SetProperty_RaisesPropertyChanged_If_FieldAndValue_NotEqual()
        {
            var prop = new NotifyPropetyChanged();
            var expected = 10;
            var field = 8;
            var expected2 = true;
            var actual = false;

            // The handler sets actual to true, so the assert shows whether the event fired at all.
            prop.PropertyChanged += (s, r) => actual = expected2;
            prop.SetProperty(ref field, expected, nameof(SetProperty_RaisesPropertyChanged_If_FieldAndValue_NotEqual));

            Assert.AreEqual(expected2, actual);
        }

        [TestMethod]
        public void SetProperty_DoesntRaisePropertyChanged_If_FieldAndValue_Equal()
        {
            var prop = new NotifyPropetyChanged();
            var expected = 10;
            var field = 10;
            var expected2 = true;
            var actual = false;

            prop.PropertyChanged += (s, r) => actual = expected2;
            // With field and value both 10, no event is expected, so actual must stay false.
            prop.SetProperty(ref field, expected, nameof(SetProperty_DoesntRaisePropertyChanged_If_FieldAndValue_Equal));

            Assert.AreNotEqual(expected2, actual);
        }

        [TestMethod]
        public void SetProperty_RaisesPropertyChanged_AfterSetting_Field()
        {
            var prop = new NotifyPropetyChanged();
            var expected = 10;
            var actual = 8;

            // Because actual is passed by ref, the handler reads the same local; asserting inside
            // it checks that the field already holds 10 when the event fires, and a failure there
            // propagates out of the SetProperty call.
            prop.PropertyChanged += (s, r) => Assert.AreEqual(expected, actual);
            prop.SetProperty(ref actual, expected, nameof(SetProperty_RaisesPropertyChanged_AfterSetting_Field));

            Assert.AreEqual(expected, actual);
        }

        [TestMethod]
        public void SetProperty_RaisesPropertyChanged_WithPropertyName()
        {
            var prop = new NotifyPropetyChanged();
            var expected = 10;
            var field = 8;
            var expected2 = "prrooop";
            var actual = "foo";

            // The handler copies the name only on an exact match, so a wrong name leaves actual at
            // "foo" and fails the assert.
            prop.PropertyChanged += (s, r) => actual = r.PropertyName == expected2 ? expected2 : actual;
            prop.SetProperty(ref field, expected, expected2);

            Assert.AreEqual(expected2, actual);
        }
    }
}
