/*
 * Button handlers that forward Done and Skip to the game manager; the skip button is shown only
 * when the cheat flag is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class JumpDuckGameUI : MonoBehaviour {

	public Button skipButton;

	public void Start() {
		skipButton.gameObject.SetActive(NativeCodeManager.i.showCheatModeButton);
	}

	public void Done() {
		JumpDuckGameManager.i.Done();
	}

	public void Skip() {
		JumpDuckGameManager.i.NextChord();
	}
}
