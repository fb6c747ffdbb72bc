using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Puts the player's saved avatar (or the default one when none is saved or it no longer loads)
/// into a lesson at the into spot, idling; loading stays true until the avatar is in.
/// </summary>
public class LoadCharacterInto : SingletonScript<LoadCharacterInto> {
	public Transform into;
	public bool loading = true;

	const string prefName = "GeneratedCharacter";

	IEnumerator Start() {
		while (!CharacterGenerator.ReadyToUse) {
			yield return null;
		}
		NativeCodeManager native = NativeCodeManager.i;
		CharacterGenerator generator;
		try {
			generator = CharacterGenerator.CreateWithConfig(PlayerPrefs.GetString(native.currentUser + prefName, native.GetDefaultCharacterString()));
		} catch (Exception e) {
			Debug.Log("Exception loading save: " + e.Message);
			generator = CharacterGenerator.CreateWithConfig(native.GetDefaultCharacterString());
		}
		while (!generator.ConfigReady) {
			yield return null;
		}
		GameObject character = generator.Generate();
		character.transform.SetParent(into, false);
		Animation animation = character.GetComponent<Animation>();
		animation["idle"].wrapMode = WrapMode.Loop;
		animation.Play("idle");
		loading = false;
	}
}
