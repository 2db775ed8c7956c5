using System.Collections.Generic;
using UnityEngine;

// The scene's containers of created objects (pooled controls, shots, decals, wires, loots, ...) and caches
// of the temporary lists and arrays that map loading fills again and again without new allocations.
public class Created : MonoBehaviour
{
	internal static Created me;

	internal static List<Vector3> tempV3 = new List<Vector3>();
	internal static List<Vector3> tempV3_2 = new List<Vector3>();
	internal static List<Vector2> tempV2 = new List<Vector2>();
	internal static List<int> tempInt = new List<int>();
	internal static List<Color32> tempColor = new List<Color32>();

	static readonly Dictionary<int, Stack<int[]>> cachedInts = new Dictionary<int, Stack<int[]>>();
	static readonly Dictionary<int, Stack<Vector3[]>> cachedLines = new Dictionary<int, Stack<Vector3[]>>();

	public Transform Cars;
	public Transform Humans;
	public Transform inputControls;
	public Transform NetConnects;
	public Transform WeaponeItems;
	public Transform destructed;
	public Transform decals;
	public Transform decalsShots;
	public Transform Sleds;
	public Transform carDetached;
	public Transform Wires;
	public Transform Loots;
	public Transform netLoots;

	void Awake()
	{
		me = this;
		Cars = Container(Cars, "Cars");
		Humans = Container(Humans, "Humans");
		inputControls = Container(inputControls, "inputControls");
		NetConnects = Container(NetConnects, "NetConnects");
		WeaponeItems = Container(WeaponeItems, "WeaponeItems");
		destructed = Container(destructed, "destructed");
		decals = Container(decals, "decals");
		decalsShots = Container(decalsShots, "decalsShots");
		Sleds = Container(Sleds, "Sleds");
		carDetached = Container(carDetached, "carDetached");
		Wires = Container(Wires, "Wires");
		Loots = Container(Loots, "Loots");
		netLoots = Container(netLoots, "netLoots");
	}

	void OnDestroy()
	{
		if (me == this)
			me = null;
	}

	// The container set in the scene, else the child of that name, made when missing.
	Transform Container(Transform set, string childName)
	{
		if (set)
			return set;
		Transform child = transform.Find(childName);
		if (!child)
		{
			child = new GameObject(childName).transform;
			child.SetParent(transform, false);
		}
		return child;
	}

	// Gives an int array back for reuse by TakeInts; arr becomes null.
	internal static void IntsToCache(ref int[] arr)
	{
		ToCache(cachedInts, ref arr);
	}

	// An int array of count items (old values in it), null for none.
	internal static int[] TakeInts(int count)
	{
		return Take(cachedInts, count);
	}

	// Gives a point line back for reuse by TakeLine; line becomes null.
	internal static void LineToCache(ref Vector3[] line)
	{
		ToCache(cachedLines, ref line);
	}

	// A point array of count items (old values in it), null for none.
	internal static Vector3[] TakeLine(int count)
	{
		return Take(cachedLines, count);
	}

	// Frees everything cached (when the map is unloaded).
	internal static void CleanUpCachedArrays()
	{
		cachedInts.Clear();
		cachedLines.Clear();
		tempV3.Clear();
		tempV3_2.Clear();
		tempV2.Clear();
		tempInt.Clear();
		tempColor.Clear();
	}

	static void ToCache<T>(Dictionary<int, Stack<T[]>> cache, ref T[] arr)
	{
		if (arr == null)
			return;
		if (arr.Length > 0)
		{
			Stack<T[]> free;
			if (!cache.TryGetValue(arr.Length, out free))
				cache.Add(arr.Length, free = new Stack<T[]>());
			free.Push(arr);
		}
		arr = null;
	}

	static T[] Take<T>(Dictionary<int, Stack<T[]>> cache, int count)
	{
		if (count <= 0)
			return null;
		Stack<T[]> free;
		if (cache.TryGetValue(count, out free) && free.Count > 0)
			return free.Pop();
		return new T[count];
	}
}
