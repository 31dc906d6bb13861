/*
 * Empty class with only a parameterless constructor and no members.
 */
using UnityEngine;
using EvneFen.Unity.Plugin;

public class iCloud
{
	public iCloud() {
	}
}
