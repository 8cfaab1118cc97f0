/*
 * Orders sprites for drawing. Each instance joins the static list while it is visible, and Sort
 * orders that list by y minus zPos, writes each position as sortingOrder and drops inactive or
 * destroyed entries. When lighting is on, Sort also tints each sprite that is not locked: white
 * inside the lit square, lighter purple in the penumbra, dark outside, always keeping the sprite's
 * alpha.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class DepthSorter : MonoBehaviour, IComparable {

	public const float BORDER = 64f;

	public static int itemCount;
	public static List<DepthSorter> list = new List<DepthSorter>();
	public static DepthSorter last = null;
	public static bool lighting;
	public static Vector3 lightSource;
	public static Rect lit = new Rect(0,0,128.1f,128.1f);
	public static Rect penumbra = new Rect(0,0,160.1f,160.1f);
	public static Color PENUMBRA_COL = new Color(171/255f, 146/255f, 217/255f); //a = 255
	public static Color DARK_COL = new Color(94/255f, 87/255f, 144/255f); //a = 255
	public static Color LIGHT_COL = new Color(1, 1, 1); //a = 255

	public bool active;
	public SpriteRenderer r;
	public Transform t;
	public float zPos;
	public int index;
	/// <summary>
	/// Tie-breaker: at equal depth, the earlier-created sprite gets the higher sortingOrder and
	/// draws on top.
	/// </summary>
	public int itemN;
	public float y;
	public bool onList;
	public bool lockCol;

	void Awake() {
		active = true;
		r = GetComponent<SpriteRenderer>();
		t = transform;
		itemN = itemCount++;
		last = this;
	}

	void OnBecameVisible() {
		if(active && !onList) {
			list.Add(this);
			onList = true;
		}
	}

	void OnBecameInvisible() {
		if(active && onList) {
			list.Remove(this);
			onList = false;
		}
	}

	/// <summary>
	/// Higher y − zPos sorts first and takes a lower sortingOrder, so sprites further down the
	/// screen draw in front; an entry whose transform is gone sorts after live ones.
	/// </summary>
	public int CompareTo(object obj) {
		if(obj == this)
			return 0;
		if(t == null)
			return 1;
		DepthSorter other = obj as DepthSorter;
		if(other.t == null)
			return -1;
		y = t.localPosition.y - zPos;
		other.y = other.t.localPosition.y - other.zPos;
		if(y == other.y) {
			if(itemN < other.itemN)
				return 1;
			else
				return -1;
		} else if(y < other.y) {
			return 1;
		} else {
			return -1;
		}
	}

	public static void Sort() {
		if(lighting) {
			lit.x = lightSource.x - lit.width * 0.5f;
			lit.y = lightSource.y - lit.height * 0.5f;
			penumbra.x = lightSource.x - penumbra.width * 0.5f;
			penumbra.y = lightSource.y - penumbra.width * 0.5f;
		}
		list.Sort();
		// Walks backwards so that RemoveAt does not skip the entry after a removed one.
		for(int i=list.Count-1;i>-1;i--) {
			DepthSorter g = list[i];
			if(!g.active || g.t == null) {
				list.RemoveAt(i);
				g.onList = g.active = false;
			} else {
				g.r.sortingOrder = g.index = i;
				if(g.lockCol)
					continue;
				if(!lighting)
					continue;
				v = g.r.transform.localPosition;
				if(lit.Contains(v)) {
					c = LIGHT_COL;
					c.a = g.r.color.a;
					g.r.color = c;
				} else if(penumbra.Contains(v)) {
					c = PENUMBRA_COL;
					c.a = g.r.color.a;
					g.r.color = c;
				} else {
					c = DARK_COL;
					c.a = g.r.color.a;
					g.r.color = c;
				}
			}
		}
	}
	public static Vector3 v;
	public static Color c;
}
