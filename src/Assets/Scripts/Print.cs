using UnityEngine;

public static class Print
{
	public static void Out(params object[] values)
	{
		string empty = string.Empty;
		for (int i = 0; i < values.Length; i++)
		{
			if (i > 0)
			{
				empty += ", ";
			}
			empty += values[i];
		}
		Debug.Log(empty);
	}
}
