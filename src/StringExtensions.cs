/*
 * Tests whether a string contains value with a chosen comparison, defaulting to case-insensitive
 * current culture, via IndexOf.
 */
using System;

public static class StringExtensions
{
		public static bool CaseInsensitiveContains (this string text, string value,
                                                    StringComparison stringComparison = StringComparison.CurrentCultureIgnoreCase)
		{
				return text.IndexOf (value, stringComparison) >= 0;
		}
}
