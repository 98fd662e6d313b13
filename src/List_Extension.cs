/*
 * List helpers for a random pick, set-like adding, order-keeping de-duplication and in-place int
 * sorting.
 */
using UnityEngine.UI;
using System.Collections.Generic;

public static class List_Extension {
	public static T GetRandom<T>(this List<T> list, System.Random rnd=null)
	{
		if(rnd==null) {
			rnd = new System.Random();
		}
		// An empty list throws here, because Next(0) returns 0 and list[0] is out of range.
		var index = rnd.Next(list.Count);
		return list[index];
	}

    public static bool Include<T>(this List<T> list, T entry) {
		if(!list.Contains(entry)) {
			list.Add(entry);
			return true;
		}
		return false;
	}

    public static List<T> Unique<T>(this List<T> list) {
		List<T> result = new List<T>();
		// Keeps the first occurrence of each value in the original order, so [3,1,3,2] becomes
		// [3,1,2]. Each Include scans the result with Contains.
		list.ForEach(x => { result.Include(x); });
		return result;
	}

    public static void SortAsc(this List<int> list) {
		list.Sort((a, b) => a-b);
	}
    public static void SortDesc(this List<int> list) {
		list.Sort((a, b) => b-a);
	}
}
