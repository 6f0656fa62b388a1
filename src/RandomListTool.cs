using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Returns a shuffled copy built by sorting on random keys. The input list is left unchanged.
/// </summary>
static class RandomListTool
{
	static Random _random;
	static RandomListTool()
	{
		// The seed is only the millisecond part of the clock, so there are just 1000 possible
		// sequences.
		_random = new Random(System.DateTime.Now.Millisecond);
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
