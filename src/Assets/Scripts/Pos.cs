using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public struct Pos // Custom positional structure for pseudo-3D grid emulation and interaction
{
	public int x;
	public int y;
	/// <summary>
	/// Constructors always leave d at 0. Equality and ToString ignore it.
	/// </summary>
	public int d; // direction value

	public Pos(int x, int y)
	{
		this.x = x;
		this.y = y;
		this.d = 0;
	}

	/// <summary>
	/// y grows downward: UP subtracts from y.
	/// </summary>
	public Pos Dir(Tile.Dir d, int step = 1) // In direction d, take step, return new Pos
	{
		switch (d)
		{
			case Tile.Dir.UP:
				return new Pos(x, y - step);
			case Tile.Dir.RIGHT:
				return new Pos(x + step, y);
			case Tile.Dir.DOWN:
				return new Pos(x, y + step);
			case Tile.Dir.LEFT:
				return new Pos(x - step, y);
			default:
				// NONE or any other value returns the position unchanged.
				return this;
		}
	}
	public Pos BDir(Bishop.BDir d, int step = 1) // Bishop equivalent
	{
		switch (d)
		{
			case Bishop.BDir.NE:
				return new Pos(x + step, y - step);
			case Bishop.BDir.SE:
				return new Pos(x + step, y + step);
			case Bishop.BDir.SW:
				return new Pos(x - step, y + step);
			case Bishop.BDir.NW:
				return new Pos(x - step, y - step);
			default:
				return this;
		}
	}
	public Pos KDir(King.KDir d, int step = 1) // King equivalent
	{
		switch (d)
		{
			case King.KDir.NE:
				return new Pos(x + step, y - step);
			case King.KDir.SE:
				return new Pos(x + step, y + step);
			case King.KDir.SW:
				return new Pos(x - step, y + step);
			case King.KDir.NW:
				return new Pos(x - step, y - step);
			case King.KDir.N:
				return new Pos(x, y - step);
			case King.KDir.E:
				return new Pos(x + step, y);
			case King.KDir.S:
				return new Pos(x, y + step);
			case King.KDir.W:
				return new Pos(x - step, y);
			default:
				return this;
		}
	}

	public void Step(Tile.Dir d, int step = 1) // Move in direction by step
	{
		switch (d)
		{
			case Tile.Dir.UP:
				y -= step;
				break;
			case Tile.Dir.RIGHT:
				x += step;
				break;
			case Tile.Dir.DOWN:
				y += step;
				break;
			case Tile.Dir.LEFT:
				x -= step;
				break;
		}
	}
	public void BStep(Bishop.BDir d, int step = 1) // Bishop equivalent
	{
		switch (d)
		{
			case Bishop.BDir.NE:
				x += step;
				y -= step;
				break;
			case Bishop.BDir.SE:
				x += step;
				y += step;
				break;
			case Bishop.BDir.SW:
				x -= step;
				y += step;
				break;
			case Bishop.BDir.NW:
				x -= step;
				y -= step;
				break;
		}
	}
	public void KStep(King.KDir d, int step = 1) // King equivalent
	{
		switch (d)
		{
			case King.KDir.NE:
				x += step;
				y -= step;
				break;
			case King.KDir.SE:
				x += step;
				y += step;
				break;
			case King.KDir.SW:
				x -= step;
				y += step;
				break;
			case King.KDir.NW:
				x -= step;
				y -= step;
				break;
			case King.KDir.N:
				y -= step;
				break;
			case King.KDir.E:
				x += step;
				break;
			case King.KDir.S:
				y += step;
				break;
			case King.KDir.W:
				x -= step;
				break;
		}
	}

	/// <summary>
	/// Works at any distance along a shared row or column. A diagonal or the same position gives
	/// NONE.
	/// </summary>
	public Tile.Dir DirTo(Pos p) // Returns direction to adjacent Pos p
	{
		if (p.x == x)
		{
			if (p.y < y)
				return Tile.Dir.UP;
			else if (p.y > y)
				return Tile.Dir.DOWN;
		}
		else if (p.y == y)
		{
			if (p.x < x)
				return Tile.Dir.LEFT;
			else if (p.x > x)
				return Tile.Dir.RIGHT;
		}
		return Tile.Dir.NONE;
	}

	public override string ToString() // Each pos as "(x,y)"
	{
		return "(" + x + "," + y + ")";
	}
	public static Pos Deserialize(string str) // Return Pos from string, counterpart of ToString above
	{
		// Expects "(x,y)" as ToString writes it: first and last chars are dropped, a bad number
		// becomes 0, and a missing comma throws.
		str = str.Substring(1, str.Length - 2);
		string[] list = str.Split(',');
		int i = 0;
		int j = 0;
		int.TryParse(list[0], out i);
		int.TryParse(list[1], out j);
		return new Pos(i, j);
	}

	public override bool Equals(object obj) // If equal object
	{
		if (!(obj is Pos))
		{
			return false;
		}
		// Compares only x and y.
		return (Pos)obj == this;
	}
	public override int GetHashCode() // GetHashCode from base.GetHashCode()
	{
		return base.GetHashCode();
	}

	/// <summary>
	/// Clockwise from up: N, (NE), E, (SE), S, (SW), W, (NW), then the center if asked for.
	/// </summary>
	public List<Pos> GetNeighbours(bool eightWay = false, bool andCenter = false) // Return neighbours in N/E/S/W or eight directions
	{
		List<Pos> list = new List<Pos>();
		list.Add(new Pos(x, y - 1));
		if (eightWay)
		{
			list.Add(new Pos(x + 1, y - 1));
		}
		list.Add(new Pos(x + 1, y));
		if (eightWay)
		{
			list.Add(new Pos(x + 1, y + 1));
		}
		list.Add(new Pos(x, y + 1));
		if (eightWay)
		{
			list.Add(new Pos(x - 1, y + 1));
		}
		list.Add(new Pos(x - 1, y));
		if (eightWay)
		{
			list.Add(new Pos(x - 1, y - 1));
		}
		if (andCenter)
		{
			list.Add(this);
		}
		return list;
	}
	public int DistTo(Pos p) // Return distance from Pos to Pos p
	{
		// Manhattan distance: (0,0) to (3,-2) is 5.
		return Mathf.Abs(p.x - x) + Mathf.Abs(p.y - y);
	}
	public float DistToModifier(Pos b, int distMax) // Return distance as modifier from 0 to 1 (distMax being greatest measured distance)
	{
		int i = DistTo(b);
		if (i < distMax)
		{
			// distMax 4 at distance 1 gives 0.75. Distance distMax or more gives 0, as does
			// distMax 0.
			return (distMax - i) * (1f / distMax);
		}
		return 0;
	}
	/// <summary>
	/// "2&gt;[1,2]&gt;[3,2]" gives (1,2),(3,2). Digits before a '[' are dropped when '[' clears the
	/// buffer.
	/// </summary>
	public static Pos[] ParsePath(string pathStr) // Returns Pos[] path from string in index>[x,y]>[x2,y2]
	{
		string tempNumber = string.Empty;
		int x = 0;
		int y = 0;
		List<Pos> path = new List<Pos>();
		for (int i = 0; i < pathStr.Length; i++)
		{
			if (pathStr[i] == ']')
			{
				y = int.Parse(tempNumber);
				path.Add(new Pos(x, y));
				tempNumber = string.Empty;
			}
			else if (pathStr[i] == ',')
			{
				x = int.Parse(tempNumber);
				tempNumber = string.Empty;
			}
			else if (pathStr[i] == '[')
			{
				tempNumber = string.Empty;
			}
			else if (pathStr[i] != '>')
			{
				tempNumber += pathStr[i];
			}
		}
		return path.ToArray();
	}
	public static int ParsePathDist(string pathStr) // Returns distance for Pos[] path see ParsePath vs DistTo
	{
		Pos[] path = ParsePath(pathStr);
		// Only the first leg counts. Fewer than two points gives 0.
		if (path.Length >= 2)
			return path[0].DistTo(path[1]);
		else
			return 0;
	}

	#region operators
	public static Pos operator +(Pos a, Pos b) // Return new Pos adding coords of Pos a and b
	{
		return new Pos(a.x + b.x, a.y + b.y);
	}
	public static Pos operator -(Pos a, Pos b) // Return new Pos subtracting coords of Pos a and b
	{
		return new Pos(a.x - b.x, a.y - b.y);
	}
	public static Pos operator *(Pos a, int b) // Return new Pos multiplying coords of Pos and int
	{
		return new Pos(a.x * b, a.y * b);
	}
	public static bool operator ==(Pos a, Pos b) // Check if coords a equals b
	{
		return a.x == b.x && a.y == b.y;
	}
	public static bool operator !=(Pos a, Pos b) // Check if coords a not equal b
	{
		return a.x != b.x || a.y != b.y;
	}
	#endregion
}
