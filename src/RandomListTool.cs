/*
 * Returns shuffled copies of string or integer lists by sorting each item on a random key drawn
 * from one shared generator.
 */
using System;
using System.Collections.Generic;
using System.Linq;

static class RandomListTool
{
	static Random _random;
	static RandomListTool()
	{
		// Seeded from the system clock's tick count.
		_random = new Random();
	}

	public static List<string> RandomizeStrings(List<string> arr)
	{
		return arr.OrderBy(item => _random.Next()).ToList();
	}

	public static List<int> RandomizeIntegers(List<int> arr)
	{
		return arr.OrderBy(item => _random.Next()).ToList();
	}
}
