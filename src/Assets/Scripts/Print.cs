/*
 * Joins any values with commas and writes the line to Unity's log.
 */
using UnityEngine;

public static class Print
{
	public static void Out(params object[] values)
	{
		string line = string.Empty;
		for (int i = 0; i < values.Length; i++)
		{
			if (i > 0)
			{
				line += ", ";
			}
			line += values[i];
		}
		Debug.Log(line);
	}
}
