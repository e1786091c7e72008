using UnityEngine;
using System.Collections.Generic;

public static class GameObjectExtensions {
	/// <summary>
	/// Adds a T to go and to each object below it that has a TNeeded; returns the added ones.
	/// </summary>
	public static T[] AddComponentRecursively<T, TNeeded>(this GameObject go) where T : Component where TNeeded : Component
	{
		List<T> added = new List<T>();
		if(go.GetComponent<TNeeded>())
			added.Add(go.AddComponent<T>());
		for(int i=0; i<go.transform.childCount; i++)
			added.AddRange(go.transform.GetChild(i).gameObject.AddComponentRecursively<T, TNeeded>());
		return added.ToArray();
	}
	
	public static void RemoveComponentRecursively<T>(this GameObject go) where T : Component
	{
		foreach(T c in go.GetComponents<T>())
			Object.Destroy(c);
		for(int i=0; i<go.transform.childCount; i++)
			go.transform.GetChild(i).gameObject.RemoveComponentRecursively<T>();
	}
}
