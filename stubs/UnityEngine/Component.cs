// Unity stand-in: Component and Behaviour, the parts attached to a GameObject.
using System;

namespace UnityEngine {
	public class Component : Object {
		GameObject owner;

		internal virtual void Attach(GameObject go) {
			owner = go;
			name = go.name;
		}

		public GameObject gameObject {
			get { return owner; }
		}

		public Transform transform {
			get { return owner.transform; }
		}

		public string tag {
			get { return owner.tag; }
			set { owner.tag = value; }
		}

		public T GetComponent<T>() {
			return owner.GetComponent<T>();
		}

		public Component GetComponent(Type type) {
			return owner.GetComponent(type);
		}

		public T[] GetComponents<T>() {
			return owner.GetComponents<T>();
		}

		public T GetComponentInChildren<T>(bool includeInactive = false) {
			return owner.GetComponentInChildren<T>(includeInactive);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
			return owner.GetComponentsInChildren<T>(includeInactive);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) {
			return owner.GetComponentsInChildren(type, includeInactive);
		}

		public T GetComponentInParent<T>() {
			return owner.GetComponentInParent<T>();
		}

		public bool CompareTag(string t) {
			return owner.CompareTag(t);
		}

		public void SendMessage(string methodName) {
			owner.SendMessage(methodName);
		}
	}

	public class Behaviour : Component {
		bool enabledFlag = true;

		public bool enabled {
			get { return enabledFlag; }
			set {
				if (enabledFlag == value) return;
				enabledFlag = value;
				Engine.EnabledChanged(this);
			}
		}

		public bool isActiveAndEnabled {
			get { return enabledFlag && gameObject.activeInHierarchy; }
		}
	}
}
