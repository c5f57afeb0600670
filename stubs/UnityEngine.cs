/*
 * Stand-in for the Unity engine, which cannot be had here: only the types the plug-in and the game
 * stand-in use. An Object counts as true while it exists, as Unity's objects do.
 */
namespace UnityEngine
{
	public class Object
	{
		public string name { get; set; }

		public static implicit operator bool(Object exists)
		{
			return exists is not null;
		}
	}

	public class MonoBehaviour : Object
	{
	}

	public struct Vector3
	{
		public float x, y, z;
	}
}
