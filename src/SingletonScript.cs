using UnityEngine;

/// <summary>
/// A behaviour of which a scene holds one: <c>i</c> finds it, caches it and calls SingletonCreated.
/// </summary>
public class SingletonScript<T> : Script where T : MonoBehaviour {

	protected static T instance;

	/// <summary>
	/// Null when the scene holds none, or more than one (nothing is cached then, so every access
	/// searches again).
	/// </summary>
	public static T i {
		get {
			if (instance != null) {
				return instance;
			}
			T[] objects = FindObjectsOfType<T>();
			if (objects.Length > 1) {
				Debug.LogError("More than one " + typeof(T) + " is in the scene!");
				return null;
			}
			if (objects.Length == 0) {
				return null;
			}
			instance = objects[0];
			SingletonScript<T> created = instance as SingletonScript<T>;
			if (created != null) {
				created.SingletonCreated();
			}
			return instance;
		}
	}

	public virtual void SingletonCreated() {
	}

	public static bool Exists_VERY_EXPENSIVE() {
		return FindObjectsOfType<T>().Length > 0;
	}

	public static void ForceReload() {
		instance = null;
	}

	public virtual void OnLevelWasLoaded() {
		instance = null;
	}
}
