/*
 * Holds a growable list of Vec2 points in which N is the index of the last point, so -1 means
 * empty. Add doubles the array when it fills, and the remove methods only move N.
 */
using UnityEngine;
using System;

[Serializable]
public class LPath
{
	public int N;
	public Vec2[] PATH = new Vec2[4];
	public LPath ()
	{
		N = -1;
	}

	public LPath (Vec2 v0, Vec2 v1)
	{
		N = 1;
		PATH [0] = v0;
		PATH [1] = v1;
	}

	public void Add (Vec2 v)
	{
		N++;
		if (N == PATH.Length) {
			Array.Resize (ref PATH, N * 2);
		}
		PATH [N] = v;
	}

	public void RemoveAll ()
	{
		N = -1;

	}

	public string Print ()
	{
		string p = "lpath=";
		for (int i = 0; i <= N; i++) {
			p += PATH [i].Print ();

		}
		Debug.Log (N);
		return p;
	}

	public void RemoveEnd ()
	{
		N--;

	}


}
