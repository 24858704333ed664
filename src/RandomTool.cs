/*
 * Picks one array element at random; the integer Random.Range excludes items.Length.
 */
using UnityEngine;

public static class RandomTool {
	public static T ChooseRandomly<T>(T[] items){
		return items[Random.Range(0, items.Length)];	
	}
}
