using System;

[Serializable]
public class Vec2
{
	/// <summary>
	/// A cell of the board: R is its row, C its column.
	/// </summary>
	public int R;
	public int C;
	public Vec2 ()
	{
	}

	public Vec2 (int r, int c)
	{
		R = r;
		C = c;
	}

	public string Print ()
	{
		return "(" + R + "," + C + ")";
	}
}
