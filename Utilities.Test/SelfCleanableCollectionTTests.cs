using Microsoft.VisualStudio.TestTools.UnitTesting;

using Nito.AsyncEx;

using System.Collections.Generic;
using System.Linq;

namespace Utilities.Test
{
    [TestClass]
    public class SelfCleanableCollectionTTests
    {
        /// <summary>
        /// Each instance owns a 1,000,000-byte array, so each helper is a large object that the
        /// garbage collector has real reason to reclaim.
        /// </summary>
        class StrongTypeHelper
        {
            private byte[] _value;
            public StrongTypeHelper()
            {
                _value = new byte[1000000];
            }
        }

        [TestMethod]
        public void Add_SingleElement_AddsElement_ToCollection()
        {
            var col = new SelfCleanableCollection<StrongTypeHelper>();

            var obj1 = new StrongTypeHelper();
            var obj2 = new StrongTypeHelper();
            int expectedCount = 2;
            col.Add(obj1);
            col.Add(obj2);
            int actualCount = col.Count(); //assert that there are 2 elements

            Assert.AreEqual(expectedCount,actualCount);
            var first = col.First();
            Assert.AreSame(obj1, first); //assert that the first element is obj1

            var last = col.Last();
            Assert.AreSame(obj2, last); //assert that the last element is obj2
        }

        [TestMethod]
        public void Add_SetOfElements_AddsElements_ToCollection()
        {
            var col = new SelfCleanableCollection<StrongTypeHelper>();

            var obj1 = new StrongTypeHelper();
            var obj2 = new StrongTypeHelper();
            var listOfObj = new List<StrongTypeHelper> { obj1, obj2 };
            var expectedCount = listOfObj.Count;
            col.Add(listOfObj.AsEnumerable()); //add to collection
            var actualCount = col.Count(); //assert that there are 2 elements

            Assert.AreEqual(expectedCount, actualCount);
            var first = col.First();
            Assert.AreSame(obj1, first); //assert that the first element is obj1

            var last = col.Last();
            Assert.AreSame(obj2, last); //assert that the last element is obj2
        }

        [TestMethod]
        public void RemoveAll_RemovesAllOccurancesOfElement_FromCollection()
        {
            var col = new SelfCleanableCollection<StrongTypeHelper>();

            var obj1 = new StrongTypeHelper();
            var obj2 = new StrongTypeHelper();

            int expectedCount = 1;
            col.Add(obj1);
            col.Add(obj2);
            // Adding obj1 twice shows that duplicates are stored, so RemoveAll has more than one
            // occurrence to remove.
            col.Add(obj1); 
            col.RemoveAll(obj1); //call to remove all occurances of obj1 from collection.

            int actualCount = col.Count(); //assert that there is one element left.

            Assert.AreEqual(expectedCount,actualCount);
            var first = col.Single();
            Assert.AreSame(obj2, first); //assert that the element that left is obj2
        }

        [TestMethod]
        public void RemoveLast_RemovesLastOccuranceOfElement_FromCollection()
        {
            var col = new SelfCleanableCollection<StrongTypeHelper>();

            var obj1 = new StrongTypeHelper();
            var obj2 = new StrongTypeHelper();

            int expectedCount = 2;
            col.Add(obj1);
            col.Add(obj2);
            // This makes the sequence obj1, obj2, obj1, so removing the last obj1 should leave
            // obj1, obj2 in that order.
            col.Add(obj1);
            col.RemoveLast(obj1); //call to remove last occurance of obj1 from collection.

            int actualCount = col.Count(); //assert that there are two element left.

            Assert.AreEqual(expectedCount, actualCount);

            var first = col.First();
            Assert.AreSame(obj1, first); //assert that the first element is obj1

            var last = col.Last();
            Assert.AreSame(obj2, last); //assert that the last element is obj2
        }

        [TestMethod]
        public void RemoveFirst_RemovesFirstOccuranceOfElement_FromCollection()
        {
            var col = new SelfCleanableCollection<StrongTypeHelper>();

            var obj1 = new StrongTypeHelper();
            var obj2 = new StrongTypeHelper();

            var expectedCount = 2;
            col.Add(obj1);
            col.Add(obj2);
            // This makes the sequence obj1, obj2, obj1, so removing the first obj1 should leave
            // obj2, obj1 in that order.
            col.Add(obj1);
            col.RemoveFirst(obj1); //call to remove first occurance of obj1 from collection.

            int actualCount = col.Count(); //assert that there are two elements left.

            Assert.AreEqual(expectedCount, actualCount);
            var first = col.First();
            Assert.AreSame(first, obj2); //assert that the first element is obj2

            var last = col.Last();
            Assert.AreSame(last,obj1); //assert that the last element is obj1
        }

        [TestMethod]
        public void Clear_Empties_Collection()
        {
            var col = new SelfCleanableCollection<StrongTypeHelper>();

            var obj1 = new StrongTypeHelper();
            var obj2 = new StrongTypeHelper();

            var expectedCount = 0;
            col.Add(obj1);
            col.Add(obj2);
            col.Clear(); //empty collection.

            var actualCount = col.Count(); //assert that there is no element in the collection.

            Assert.AreEqual(expectedCount, actualCount);
        }

        [TestMethod]
        public void OnGabbargeCollecting_RemovesUnreferenced_Elements_FromCollection()
        {
            var col = new SelfCleanableCollection<StrongTypeHelper>();

            var obj1 = new StrongTypeHelper();
            var obj2 = new StrongTypeHelper();
            // The list and the local variables are the only references outside the collection; the
            // test removes both for obj1.
            var listOfObj = new List<StrongTypeHelper> { obj1, obj2 };
            col.Add(listOfObj.AsEnumerable()); //add to collection
            // After this removal and the null below, only the collection still refers to obj1, so
            // expectedCount becomes 1.
            listOfObj.Remove(obj1);
            obj1 = null;

            int expectedCount = listOfObj.Count;
            // This forces a full blocking collection. The test expects the collection not to keep
            // obj1 alive and to drop it without any call to Remove.
            System.GC.Collect(); //force clean

            var first = col.First();
            Assert.AreSame(obj2, first); //assert the element left is obj2

            var actualCount = col.Count();
            Assert.AreEqual(expectedCount,actualCount);

        }

        [TestMethod]
        public void Enumeration_EnumeratesSavedElements_InOriginalOrder()
        {
            var col = new SelfCleanableCollection<StrongTypeHelper>();

            var listOfObj = new List<StrongTypeHelper> { new StrongTypeHelper(),new StrongTypeHelper(), new StrongTypeHelper() };
            col.Add(listOfObj);
            int index = 0;
            foreach (var item in col)
            {
                Assert.AreSame(listOfObj[index], item);
                ++index;
            }

            index = 0;
            // The cast makes foreach use the non-generic IEnumerable.GetEnumerator, so both
            // enumerators are checked for the same order.
            foreach (var item in (System.Collections.IEnumerable)col)
            {
                Assert.AreSame(listOfObj[index], item);
                ++index;
            }
        }
    }
}
