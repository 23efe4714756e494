/*
 * Unit tests for duplicate removal in Sorter, string splitting in Tokeniser, and checked primitive
 * conversion in TypeCaster.
 */
using System;
using SyleRia.Collections;
using SyleRia.Conversion;
using SyleRia.Text;
using Xunit;

namespace SyleRia.Tests
{
	public class SorterTests
	{
		[Fact]
		public void RemoveDuplicatesKeepsFirstSpellingIgnoringCaseAndDropsBlanks()
		{
			// Matching ignores case and keeps the first spelling seen, while empty strings and
			// nulls are dropped by default.
			Assert.Equal(new[] { "a", "b" }, Sorter.RemoveDuplicates(new[] { "a", "b", "A", "", "B", "" }));
			Assert.Equal(new[] { "a", "b" }, Sorter.RemoveDuplicates(new[] { "a", null, "b", "A" }));
		}

		[Fact]
		public void BlanksAreKeptWhenNotElided()
		{
			// With false, blanks are kept and are not deduplicated, yet "A" is still removed as a
			// duplicate of "a".
			Assert.Equal(new[] { "a", "", "" }, Sorter.RemoveDuplicates(new[] { "a", "", "", "A" }, false));
		}

		[Fact]
		public void ObjectsAreComparedByEquals()
		{
			// Boxed values match by Equals, and null is dropped.
			Assert.Equal(new object[] { 1, "x", 2 }, Sorter.RemoveDuplicates(new object[] { 1, "x", 1, 2, "x" }));
			Assert.Equal(new object[] { 1, 2 }, Sorter.RemoveDuplicates(new object[] { 1, null, 2, 1 }));
		}
	}

	public class TokeniserTests
	{
		[Fact]
		public void TokeniseByStringKeepsTrailingBlank()
		{
			// A trailing delimiter yields a trailing empty token.
			Assert.Equal(new[] { "a", "b", "" }, Tokeniser.Tokenise("a~|b~|", "~|"));
		}

		[Fact]
		public void OverlappingDelimitersAreNotCountedTwice()
		{
			// The match at index 0 consumes two characters, so the search resumes at index 2 and
			// leaves "a".
			Assert.Equal(new[] { "", "a" }, Tokeniser.Tokenise("aaa", "aa"));
		}

		[Fact]
		public void BlanksAreElided()
		{
			Assert.Equal(new[] { "a", "b" }, Tokeniser.Tokenise("a~~b~", "~", true));
			Assert.Empty(Tokeniser.Tokenise("~~", "~", true));
			// Without the elide flag, the empty token between two separators is kept.
			Assert.Equal(new[] { "a", "", "b" }, Tokeniser.Tokenise("a~~b", '~'));
			Assert.Equal(new[] { "a", "b" }, Tokeniser.Tokenise("~a~~b", '~', true));
		}

		[Fact]
		public void NullGivesNoTokens()
		{
			// Null input gives an empty sequence rather than throwing.
			Assert.Empty(Tokeniser.Tokenise(null, "~"));
			Assert.Empty(Tokeniser.Tokenise(null, '~', true));
		}
	}

	public class TypeCasterTests
	{
		[Fact]
		public void CastsTextAndPrimitives()
		{
			Assert.Equal(42, TypeCaster.int_cast((object)"42"));
			Assert.Equal(7L, TypeCaster.long_cast((object)7));
		}

		[Fact]
		public void SignedAndUnsignedAreRefusedUnlessAccepted()
		{
			// A sign change is refused unless accepted, and the exception records the source and
			// target types.
			TypeCastException e = Assert.Throws<TypeCastException>(() => TypeCaster.int_cast((object)5u));
			Assert.Equal(typeof(uint), e.From);
			Assert.Equal(typeof(int), e.To);
			Assert.Throws<TypeCastException>(() => TypeCaster.uint_cast((object)5));
			Assert.Equal(5, TypeCaster.int_cast((object)5u, true));
			Assert.Equal(5u, TypeCaster.uint_cast((object)5, true));
		}

		[Fact]
		public void NonPrimitiveSourceIsRefused()
		{
			// Decimal is not a primitive, so it is refused with this exact message.
			TypeCastException e = Assert.Throws<TypeCastException>(() => TypeCaster.double_cast((object)1.5m));
			Assert.Equal("Could not convert an instance of type System.Decimal to type System.Double", e.Message);
		}

		[Fact]
		public void OutOfRangeOverflows()
		{
			// 200 is above the sbyte maximum of 127.
			Assert.Throws<OverflowException>(() => TypeCaster.sbyte_cast((object)200));
		}
	}
}
