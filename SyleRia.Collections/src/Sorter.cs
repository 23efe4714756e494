using System;

namespace SyleRia.Collections
{
	public class Sorter
	{
		private Sorter()
		{
		}
		
		//removes duplicates from the Array and returns a new Array with that contains the normalized
		//objects.
		public static string[] RemoveDuplicates( string[] strings, bool elideEmptyStrings)
		{
			int removedCount = 0;
			// Each distinct empty string is counted once, because its later copies are already
			// nulled before the outer loop reaches them.
			int emptyStringCount = 0;
			// Nulls met by the outer loop: those in the input and the duplicates nulled below.
			int nullCount = 0;
			int s1;
			int s2;
			for ( s1 = 0; s1 < strings.Length; s1++)
			{
				if ( strings[s1] != null )
				{
					if ( elideEmptyStrings && strings[s1].Length == 0)
						emptyStringCount++;
					for ( s2 = s1 + 1; s2 < strings.Length; s2++)
					{
						// The match ignores letter case, so "Abc" and "ABC" count as the same
						// entry.
						if ( strings[s2] != null && string.Compare( strings[s1], strings[s2], true) == 0)
						{
							if ( elideEmptyStrings || strings[s1].Length != 0)
							{
								// Later matches are nulled in the caller's own array, so the input
								// is changed by this call. The first spelling seen is the one
								// kept.
								strings[s2] = null;
								removedCount++;
							}
						}
					}
				}
				else
					nullCount++;
			}//end outer for
			string[] normalizedStrings = null;
			if ( removedCount != strings.Length)
			{
				// Example: {"a","A",""} with elision on gives nullCount 1 and emptyStringCount
				// 1, so the new array has 3-2 = 1 slot, holding "a".
				normalizedStrings = new string[strings.Length - ( nullCount + emptyStringCount)];
				int s = 0;
				int sb = 0;
				for (; s < strings.Length; s++)
					if ( strings[s] != null)
						if ( !elideEmptyStrings || strings[s].Length != 0)
							normalizedStrings[sb++] = strings[s];
			}
			return normalizedStrings;
		}//eof method removeduplicates strings returns normalized strings.

		//its overloaded -> without parameters calls the previous method with elideEmpty flag set to true.
		public static string[] RemoveDuplicates( string[] strings)
		{
			return RemoveDuplicates( strings, true);
		}
		//normalizes the Array and returns a new Array with normalized objects
		public static object[] RemoveDuplicates(object[] objects)
		{
			int o1;
			int o2;
			int removedCount = 0;
			// Nulls met by the outer loop: those in the input and the duplicates nulled below.
			int nullCount = 0;
			for (o1 = 0; o1 < objects.Length; o1++)
			{
				if ( objects[o1] != null)
				{
					for (o2 = o1 + 1; o2 < objects.Length; o2++)
					{
						// Object.Equals honours an overridden Equals, so equality here follows
						// each item's own type.
						if ( objects[o2] != null && Object.Equals( objects[o1], objects[o2]) )
						{
							objects[o2] = null;
							removedCount++;
						}
					}
				}
				else
					nullCount++;
			}//end outer for
			object[] normalizedObjects = null;
			if ( removedCount != objects.Length)
			{
				// Kept items stay in their first-seen order.
				normalizedObjects = new object[ objects.Length - nullCount];
				int o = 0;
				int ob = 0;
				for ( ; o < objects.Length; o++)
					if ( objects[o] != null)
						normalizedObjects[ob++] = objects[o];
			}
			return normalizedObjects;
		}//eof RemoveDuplicates object[] returns object[]
	}//eof class sorter			
}//eof namespace
