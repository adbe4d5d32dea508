/*
 * Groups a name, a float percentage and an int index into one struct, copied on assignment.
 */
using UnityEngine;

public struct Status{
	public string name;
	public float percentage;
	public int index;
}
