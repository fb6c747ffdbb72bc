using UnityEngine;

/// <summary>
/// An AnimatedWindow of which a scene holds one, reached through <c>i</c> as a SingletonScript is.
/// </summary>
public class SingletonDialog<T> : AnimatedWindow where T : MonoBehaviour {

	public static T i {
		get {
			return SingletonScript<T>.i;
		}
	}
}
