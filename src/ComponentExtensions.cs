using UnityEngine;

public static class ComponentExtensions {

	/// <summary>
	/// The game object of this component's parent transform.
	/// </summary>
	public static GameObject parent(this Component c) {
		return c.transform.parent.gameObject;
	}
}
