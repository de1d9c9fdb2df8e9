/*
 * Declares an empty ResourceSystem class with a parameterless constructor and no state.
 */
using UIData;
using UnityEngine;

public class ResourceSystem
{
	public ResourceSystem()
	{
	}
}
