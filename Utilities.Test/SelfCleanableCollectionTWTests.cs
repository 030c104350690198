/*
 * Unit tests for SelfCleanableCollection, which stores items as WeekTypeHelper and returns them as
 * StrongTypeHelper. Each collection is built from three delegates: one turning a stored item into
 * a returned one, one turning an added item into its stored form, and a predicate taking the
 * argument passed to a removal call plus a stored item. Tests add items, then inspect count, order
 * and ids through LINQ, and each result has passed through the to-strong delegate. The shared
 * standardTarget is rebuilt before every test, so no test sees another's items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Utilities.Test
{
	[TestClass]
	public class SelfCleanableCollectionTWTests
	{
		/// <summary>
		/// Shared fixture used by tests that need plain round-tripping; TestInit replaces it before
		/// each test.
		/// </summary>
		private SelfCleanableCollection<SelfCleanableCollectionTWTests.StrongTypeHelper, SelfCleanableCollectionTWTests.WeekTypeHelper> standardTarget;

		[TestInitialize]
		public void TestInit()
		{
			// Both conversions copy Id unchanged and the predicate compares Ids, so an item comes
			// back with the same Id it was added with.
			this.standardTarget = new SelfCleanableCollection<SelfCleanableCollectionTWTests.StrongTypeHelper, SelfCleanableCollectionTWTests.WeekTypeHelper>(
				(w) => new StrongTypeHelper(w.Id),
				(s) => new WeekTypeHelper(s.Id),
				(s, w) => s.Id == w.Id);
		}

		[TestMethod]
		public void Add_SingleElement_AddsElement_ToCollection()
		{
			var toTest = this.standardTarget;
			var expected1 = new StrongTypeHelper("1");
			var expected2 = new StrongTypeHelper("2");
			var expectedCount = 2;

			toTest.Add(expected1);
			toTest.Add(expected2);

			// Count() here is the LINQ extension, so it enumerates the collection and counts what
			// the to-strong delegate returns.
			var count = toTest.Count();
			Assert.AreEqual(expectedCount, count);

			var first = toTest.First();
			Assert.AreEqual(expected1.Id, first.Id);

			var last = toTest.Last();
			Assert.AreEqual(expected2.Id, last.Id);
		}

		[TestMethod]
		public void Add_SetOfElements_AddsElements_ToCollection()
		{
			var toTest = this.standardTarget;
			var expected1 = new StrongTypeHelper("1");
			var expected2 = new StrongTypeHelper("2");
			var toAdd = new List<StrongTypeHelper>() { expected1, expected2 };
			var expectedCount = toAdd.Count;

			// AsEnumerable gives the argument the static type IEnumerable, so the sequence form of
			// Add receives both items.
			toTest.Add(toAdd.AsEnumerable());

			var count = toTest.Count();
			Assert.AreEqual(expectedCount, count);

			var first = toTest.First();
			Assert.AreEqual(expected1.Id, first.Id);

			var last = toTest.Last();
			Assert.AreEqual(expected2.Id, last.Id);
		}

		[TestMethod]
		public void Add_SavesElements_CreatedBy_ToWeak()
		{
			var prefix = "fake";
			// To-weak prepends the prefix while to-strong copies Id as is. If stored items came
			// from to-weak, "1" is enumerated as "fake1"; if the added object were kept, it would
			// stay "1". The predicate always returns false.
			var toTest = new SelfCleanableCollection<SelfCleanableCollectionTWTests.StrongTypeHelper, SelfCleanableCollectionTWTests.WeekTypeHelper>(
				(w) => new StrongTypeHelper(w.Id),
				(s) => new WeekTypeHelper(prefix + s.Id),
				(s, w) => false);

			var expected1 = new StrongTypeHelper("1");
			var expected2 = new StrongTypeHelper("2");
			var toAdd = new List<StrongTypeHelper>() { expected1, expected2 };
			var expectedCount = toAdd.Count;

			toTest.Add(toAdd.AsEnumerable());

			var count = toTest.Count();
			Assert.AreEqual(expectedCount, count);

			var first = toTest.First();
			Assert.AreEqual(prefix + expected1.Id, first.Id);

			var last = toTest.Last();
			Assert.AreEqual(prefix + expected2.Id, last.Id);
		}

		[TestMethod]
		public void RemoveAll_RemovesAllOccurancesOfElement_FromCollection_Where_Match_ReturnsTrue()
		{
			var toRemove = "ToRemove";
			var toKeep = "ToKeep";

			// The predicate ignores its first argument and looks only at the stored Id, so
			// "whatever" matches every item containing "ToRemove".
			var toTest = new SelfCleanableCollection<SelfCleanableCollectionTWTests.StrongTypeHelper, SelfCleanableCollectionTWTests.WeekTypeHelper>(
				(w) => new StrongTypeHelper(w.Id),
				(s) => new WeekTypeHelper(s.Id),
				(s, w) => w.Id.Contains(toRemove));
			toTest.Add(new StrongTypeHelper("1" + toRemove));
			toTest.Add(new StrongTypeHelper("2" + toRemove));
			toTest.Add(new StrongTypeHelper("3" + toKeep));
			toTest.Add(new StrongTypeHelper("4" + toRemove));
			toTest.Add(new StrongTypeHelper("5" + toKeep));
			
			// Items 1, 2 and 4 match and are removed, leaving "3ToKeep" and "5ToKeep".
			toTest.RemoveAll(new StrongTypeHelper("whatever"));
			Assert.IsTrue(toTest.All(el => el.Id.Contains(toKeep)));
		}

		[TestMethod]
		public void RemoveFirst_RemovesFirstOccuranceOfElement_FromCollection_Where_Match_RetrurnsTrue()
		{
			var toRemove = "ToRemove";
			var toKeep = "ToKeep";
			var expected1 = "1" + toKeep;
			var toBeRemoved1 = "2" + toRemove;
			var expected2 = "3" + toKeep;
			var expected3 = "4" + toRemove;
			var expected4 = "5" + toKeep;
			// Two items match: "2ToRemove" and "4ToRemove". The named variables record which one
			// must survive.
			var toTest = new SelfCleanableCollection<SelfCleanableCollectionTWTests.StrongTypeHelper, SelfCleanableCollectionTWTests.WeekTypeHelper>(
				(w) => new StrongTypeHelper(w.Id),
				(s) => new WeekTypeHelper(s.Id),
				(s, w) => w.Id.Contains(toRemove));
			toTest.Add(new StrongTypeHelper(expected1));
			toTest.Add(new StrongTypeHelper(toBeRemoved1));
			toTest.Add(new StrongTypeHelper(expected2));
			toTest.Add(new StrongTypeHelper(expected3));
			toTest.Add(new StrongTypeHelper(expected4));

			// Only the earliest match, "2ToRemove", goes, so the count drops from 5 to 4 and
			// "4ToRemove" stays exactly once.
			toTest.RemoveFirst(new StrongTypeHelper("whatever"));
			Assert.AreEqual(4, toTest.Count());
			Assert.AreEqual(1, toTest.Count(el => el.Id == expected1));
			Assert.AreEqual(1, toTest.Count(el => el.Id == expected2));
			Assert.AreEqual(1, toTest.Count(el => el.Id == expected3));
			Assert.AreEqual(1, toTest.Count(el => el.Id == expected4));
		}

		[TestMethod]
		public void RemoveLast_RemovesLastOccuranceOfElement_FromCollection_Where_Match_RetrurnsTrue()
		{
			var toRemove = "ToRemove";
			var toKeep = "ToKeep";
			var expected1 = "1" + toRemove;
			var expected2 = "2" + toRemove;
			var expected3 = "3" + toKeep;
			var toBeRemoved1 = "4" + toRemove;
			var expected4 = "5" + toKeep;
			// Three items match here: positions 1, 2 and 4, all containing "ToRemove".
			var toTest = new SelfCleanableCollection<SelfCleanableCollectionTWTests.StrongTypeHelper, SelfCleanableCollectionTWTests.WeekTypeHelper>(
				(w) => new StrongTypeHelper(w.Id),
				(s) => new WeekTypeHelper(s.Id),
				(s, w) => w.Id.Contains(toRemove));
			toTest.Add(new StrongTypeHelper(expected1));
			toTest.Add(new StrongTypeHelper(expected2));
			toTest.Add(new StrongTypeHelper(expected3));
			toTest.Add(new StrongTypeHelper(toBeRemoved1));
			toTest.Add(new StrongTypeHelper(expected4));

			// Only the latest match, "4ToRemove", is removed. The earlier matches "1ToRemove" and
			// "2ToRemove" must each remain once.
			toTest.RemoveLast(new StrongTypeHelper("whatever"));
			Assert.AreEqual(4, toTest.Count());
			Assert.AreEqual(1, toTest.Count(el => el.Id == expected1));
			Assert.AreEqual(1, toTest.Count(el => el.Id == expected2));
			Assert.AreEqual(1, toTest.Count(el => el.Id == expected3));
			Assert.AreEqual(1, toTest.Count(el => el.Id == expected4));
		}

		[TestMethod]
		public void Clear_Empties_Collection()
		{
			// With a predicate that never matches, only Clear can empty the collection in this
			// test.
			var toTest = new SelfCleanableCollection<SelfCleanableCollectionTWTests.StrongTypeHelper, SelfCleanableCollectionTWTests.WeekTypeHelper>(
				(w) => new StrongTypeHelper(w.Id),
				(s) => new WeekTypeHelper(s.Id),
				(s, w) => false);
			toTest.Add(new StrongTypeHelper("1"));
			toTest.Add(new StrongTypeHelper("2"));
			toTest.Add(new StrongTypeHelper("3"));
			toTest.Add(new StrongTypeHelper("4"));
			toTest.Add(new StrongTypeHelper("5"));

			// Count() enumerates, so a result of 0 shows nothing is returned after Clear.
			toTest.Clear();
			Assert.AreEqual(0, toTest.Count());
		}

		[TestMethod]
		public void Enumeration_ReturnsElements_CreatedBy_ToStrong()
		{
			var suffix = "fake";
			var unexpected1 = "1";
			var unexpected2 = "2";
			var unexpected3 = "3";
			var unexpected4 = "4";
			var unexpected5 = "5";

			// To-strong appends the suffix, so a stored "1" is enumerated as "1fake" and a bare
			// "1" never appears.
			var toTest = new SelfCleanableCollection<SelfCleanableCollectionTWTests.StrongTypeHelper, SelfCleanableCollectionTWTests.WeekTypeHelper>(
				(w) => new StrongTypeHelper(w.Id + suffix),
				(s) => new WeekTypeHelper(s.Id),
				(s, w) => false);
			toTest.Add(new StrongTypeHelper(unexpected1));
			toTest.Add(new StrongTypeHelper(unexpected2));
			toTest.Add(new StrongTypeHelper(unexpected3));
			toTest.Add(new StrongTypeHelper(unexpected4));
			toTest.Add(new StrongTypeHelper(unexpected5));

			// The predicate is always false, so this RemoveLast removes nothing and all five items
			// are still enumerated.
			toTest.RemoveLast(new StrongTypeHelper("whatever"));
			Assert.AreEqual(5, toTest.Count());
			Assert.AreEqual(0, toTest.Count(el => el.Id == unexpected1));
			Assert.AreEqual(0, toTest.Count(el => el.Id == unexpected2));
			Assert.AreEqual(0, toTest.Count(el => el.Id == unexpected3));
			Assert.AreEqual(0, toTest.Count(el => el.Id == unexpected4));
			Assert.AreEqual(0, toTest.Count(el => el.Id == unexpected5));
			Assert.AreEqual(1, toTest.Count(el => el.Id == unexpected1 + suffix));
			Assert.AreEqual(1, toTest.Count(el => el.Id == unexpected2 + suffix));
			Assert.AreEqual(1, toTest.Count(el => el.Id == unexpected3 + suffix));
			Assert.AreEqual(1, toTest.Count(el => el.Id == unexpected4 + suffix));
			Assert.AreEqual(1, toTest.Count(el => el.Id == unexpected5 + suffix));
		}

		[TestMethod]
		public void Enumeration_EnumeratesSavedElements_InOriginalOrder()
		{
			var toTest = this.standardTarget;
			// The ids are deliberately unsorted, so the assertion holds only if enumeration keeps
			// insertion order.
			var toAdd = new string[] { "x1", "c2", "e3", "f4", "r5" };
			var expectedOrder = toAdd;
			toTest.Add(toAdd.Select(el => new StrongTypeHelper(el)));

			var enumerated = toTest.Select(el => el.Id).ToArray();
			CollectionAssert.AreEqual(expectedOrder, enumerated);
		}

		[TestMethod]
		public void Enumeration_Nested_EnumeratesEveryPair()
		{
			var toTest = this.standardTarget;
			toTest.Add(new[] { "x1", "c2", "e3" }.Select(el => new StrongTypeHelper(el)));

			// The inner Select enumerates the same collection once for each outer item. Three
			// items give 3 × 3 = 9 pairs, and nine distinct strings show every pairing occurred
			// once, so the inner pass does not disturb the outer one.
			var pairs = toTest.SelectMany(outer => toTest.Select(inner => outer.Id + inner.Id)).ToArray();
			Assert.AreEqual(9, pairs.Length);
			Assert.AreEqual(9, pairs.Distinct().Count());
		}

		[TestMethod]
		public void Enumeration_Skeeps_Elements_Where_ToStrong_ReturnsNull()
		{
			var toSkeep = "e3";
			var toAdd = new string[] { "x1", "c2", toSkeep, "f4", "r5" };
			var expectedOrder = toAdd.Where(el => el != toSkeep).ToArray();

			// To-strong returns null for "e3", so enumeration yields x1, c2, f4 and r5, and the
			// survivors keep their order.
			var toTest = new SelfCleanableCollection<SelfCleanableCollectionTWTests.StrongTypeHelper, SelfCleanableCollectionTWTests.WeekTypeHelper>(
				(w) => w.Id == toSkeep ? null : new StrongTypeHelper(w.Id),
				(s) => new WeekTypeHelper(s.Id),
				(s, w) => false);
			toTest.Add(toAdd.Select(el => new StrongTypeHelper(el)));

			var enumerated = toTest.Select(el => el.Id).ToArray();
			CollectionAssert.AreEqual(expectedOrder, enumerated);
		}

		[TestMethod]
		public void Enumeration_Skeeps_And_Removes_Elements_Where_ToStrong_ReturnsNull()
		{
			var toSkeep = "e3";
			var toAdd = new string[] { "x1", "c2", toSkeep, "f4", "r5" };
			var expectedOrder = toAdd.Where(el => el != toSkeep).ToArray();
			// Records which enumeration pass is running whenever "e3" is converted. The first pass
			// sets it to 2, so meeting "e3" again in a second pass fails the assertion inside the
			// delegate.
			var actualEncounter = 1;
			var unexpectedEncounter = 2;
			var toTest = new SelfCleanableCollection<SelfCleanableCollectionTWTests.StrongTypeHelper, SelfCleanableCollectionTWTests.WeekTypeHelper>(
				(w) => {
					if(w.Id == toSkeep)
					{
						// This assertion runs inside to-strong, so it fails the test from within
						// the enumeration itself.
						Assert.AreNotEqual(unexpectedEncounter, actualEncounter, "The element to be skept in the first run, should have been removed and thus not be encountered in the second one.");
						actualEncounter = unexpectedEncounter;
						return null;
					}
					return new StrongTypeHelper(w.Id);
				},
				(s) => new WeekTypeHelper(s.Id),
				(s, w) => false);
			toTest.Add(toAdd.Select(el => new StrongTypeHelper(el)));

			// The first pass meets "e3" and gets null from to-strong. The test expects this to
			// remove the item from storage.
			var enumerated = toTest.Select(el => el.Id).ToArray();
			// Only the second pass is checked. It must yield the same four ids without calling
			// to-strong for "e3" again.
			enumerated = toTest.Select(el => el.Id).ToArray();
			CollectionAssert.AreEqual(expectedOrder, enumerated);
		}

		/// <summary>
		/// Minimal returned item type with a read-only Id. It does not override equality, so the
		/// tests compare Ids rather than instances.
		/// </summary>
		private class StrongTypeHelper
		{
			public StrongTypeHelper(string id)
			{
				Id = id;
			}

			public string Id { get; }
		}

		/// <summary>
		/// Stored item type, with the same shape as StrongTypeHelper. Keeping the two as separate
		/// classes means the conversions can only be done by the supplied delegates.
		/// </summary>
		private class WeekTypeHelper
		{
			public WeekTypeHelper(string id)
			{
				Id = id;
			}

			public string Id { get; }
		}
	}
}
