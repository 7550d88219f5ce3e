/*
 * Parses a string into enum type T by member name, ignoring case. Enum.Parse throws on names that
 * do not match.
 */
using System;

public class EnumParse
{
	public static T ParseEnum<T>(string value)
	{
		return (T) Enum.Parse(typeof(T), value, true);
	}

}
