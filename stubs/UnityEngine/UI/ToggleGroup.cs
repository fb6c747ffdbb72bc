// Unity stand-in: ToggleGroup, which keeps at most one of its toggles on.
using System.Linq;

namespace UnityEngine.UI {
	public class ToggleGroup : EventSystems.UIBehaviour {
		public bool allowSwitchOff;

		/// <summary>Turns off every other toggle of the group on a loaded object.</summary>
		public void NotifyToggleOn(Toggle toggle) {
			foreach (Toggle other in Object.FindObjectsOfType<Toggle>().Where(t => t.group == this && t != toggle))
				other.isOn = false;
		}
	}
}
