using UnityEngine;

/// <summary>
/// An AnimatedWindow of which a scene holds one, reached through <c>i</c>.
/// </summary>
public class SingletonDialog<T> : AnimatedWindow where T : MonoBehaviour {

	protected static T instance;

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
			return instance;
		}
	}
}
